/*
 * An overlay that edits one kit template tool's minimum quantity, reload quantity and location.
 * The constructor fills the quantity text properties through their own setters, so the decimal
 * fields are parsed from the start. AnswerCommand passes a bool to Answered. On accept, Answered
 * validates a shallow copy of the kit tool, then asks the location picker for its selection
 * through a callback. Only a valid selection writes the copy and location back into the shared
 * display row, hands the row to the caller's callback and closes the overlay. On cancel, the
 * callback gets null. Both paths dispose the picker in OnFinished.
 */
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.LocationGenerics;
using System.Collections.Generic;

namespace ToolControlGUI.MasterTools.ParentChild
{
    //-------------------------------------------
    //
    //    KitTemplateToolOverlayVM Class
    //
    //-------------------------------------------

    public class KitTemplateToolOverlayVM : AbstractOverlayVM
    {
        /// <summary>
        /// This display row is owned by the caller and is changed in place. It is only written
        /// after validation passes and a valid location is chosen.
        /// </summary>
        private readonly MasterKitToolDisplay mKitTemplateToolDisplay;
        /// <summary>
        /// Receives the edited display row on accept, or null on cancel.
        /// </summary>
        private readonly Action<MasterKitToolDisplay> mCallback;
        private decimal mMinQuantity;
        /// <summary>
        /// Null means no reload quantity. -1 marks text that could not be parsed.
        /// </summary>
        private decimal? mReloadQuantity;
        private string mMinQuantityString;
        private string mReloadQuantityString;


        public MasterToolIdCardVM IdCard { get; }

        public string SelectQuantitiesHeader { get { return GUIStrings.Select + ": " + GUIStrings.Quantity; } }
        

        /// <summary>
        /// Keeps two decimal places, so "1.005" is stored as 1 (rounding to even) and "2.345" as
        /// 2.34. Unparsable text is kept as the shown string and sets the value to -1 so
        /// validation rejects it.
        /// </summary>
        public string MinQuantityString
        {
            get { return mMinQuantityString; }
            set
            {
                // Setting the same text again does nothing: there is no reparse and no
                // notification.
                if (mMinQuantityString != value)
                {
                    if (decimal.TryParse(value, out decimal result))
                    {
                        mMinQuantityString = value;
                        mMinQuantity = Math.Round(result, 2);
                    }
                    else
                    {
                        mMinQuantityString = value;
                        mMinQuantity = -1;
                    }
                    OnPropertyChanged("MinQuantityString");
                }
            }
        }
        /// <summary>
        /// Unlike the minimum quantity, empty or null text clears the value to null instead of
        /// marking an error. For example, "" gives null, "abc" gives -1 and "3.456" gives 3.46.
        /// </summary>
        public string ReloadQuantityString
        {
            get { return mReloadQuantityString; }
            set
            {
                int errorValue = -1;
                if (mReloadQuantityString != value)
                {
                    if (decimal.TryParse(value, out decimal result))
                    {
                        mReloadQuantityString = value;
                        mReloadQuantity = Math.Round(result, 2);
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        mReloadQuantityString = null;
                        mReloadQuantity = null;
                    }
                    else
                    {
                        mReloadQuantityString = value;
                        mReloadQuantity = errorValue;
                    }
                    OnPropertyChanged("ReloadQuantityString");
                }
            }
        }


        /// <summary>
        /// Computed once from the master tool: true when its issue behavior is not durable.
        /// </summary>
        public bool IsConsumable { get; }
        public string Units { get { return mKitTemplateToolDisplay.Units; } }





        public LocationGenericsToolParentChildListSelectorVM LocationPicker { get; }

        public ICommand AnswerCommand { get; }





        public KitTemplateToolOverlayVM(IDisplayManagerInfo info, MasterKitToolDisplay kitTemplateToolDisplay, Action<MasterKitToolDisplay> callback) : base(info, 0, null)
        {
            IdCard = new MasterToolIdCardVM(info);
            IdCard.ChangeSelection(kitTemplateToolDisplay.MasterTool, null);

            mKitTemplateToolDisplay = kitTemplateToolDisplay;
            mCallback = callback;

            IsConsumable = !IssueBehaviorHelper.IsDurable(kitTemplateToolDisplay.MasterTool.IssueBehavior);
            // The picker starts on the kit tool's current location generic id.
            LocationPicker = new LocationGenericsToolParentChildListSelectorVM(info, null, false, kitTemplateToolDisplay.KitTool.LocationGenericsId);

            MinQuantityString = kitTemplateToolDisplay.KitTool.MinQuantity.ToString();
            // A null reload quantity prints as an empty string, and the setter turns that back
            // into null.
            ReloadQuantityString = kitTemplateToolDisplay.KitTool.ReloadQuantity.ToString();
            
            // The command parameter must be a bool. The cast in ExecuteDelegate throws for
            // anything else.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitTemplateToolAnswerError)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool)x),
            };
        }




        private void Answered(bool answer)
        {
            if (answer)
            {
                // The work is wrapped by the error handler factory under KitBuilderError, and the
                // returned delegate is run at once by the trailing call.
                Info.ErrorHandlerFactory.Get(() =>
                {
                    // Edits go on a shallow copy, so the display keeps its old KitTool if
                    // validation throws or the location turns out invalid.
                    WcfMasterToolParentChild newKitTemplateTool = mKitTemplateToolDisplay.KitTool.ShallowCopy();
                    newKitTemplateTool.MinQuantity = mMinQuantity;
                    newKitTemplateTool.ReloadQuantity = mReloadQuantity;


                    List<ValidationError> errorList = WcfMasterToolParentChildValidator.ValidateQuantities(newKitTemplateTool, mKitTemplateToolDisplay.MasterTool);
                    // Any validation error throws here. Control then never reaches the location
                    // step, and the overlay stays open.
                    if (errorList.Count > 0) { throw new ToolControlValidationException(ConditionLocations.KitBuilderError, errorList); }

                    // The location arrives through a callback. If the selection is invalid,
                    // nothing is written and the overlay is not finished.
                    LocationPicker.GetCurrentSelection((loc, isValid) =>
                        {
                            if (isValid)
                            {
                                // Choosing no location stores a null id.
                                newKitTemplateTool.LocationGenericsId = loc?.Id;
                                mKitTemplateToolDisplay.KitTool = newKitTemplateTool;
                                mKitTemplateToolDisplay.LocationGeneric = loc;
                                mCallback.Invoke(mKitTemplateToolDisplay);
                                OnFinished();
                            }
                        });
                }, ConditionLocations.KitBuilderError)();
            }
            else
            {
                mCallback.Invoke(null);
                OnFinished();
            }
        }

        /// <summary>
        /// Runs on both the accept and cancel paths. It disposes the picker before the base finish.
        /// </summary>
        protected override void OnFinished()
        {
            LocationPicker?.Dispose();
            base.OnFinished();
        }
    }
}
