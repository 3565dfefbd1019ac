/*
 * Backs a filterable picker over the location generics of the ToolParentChild type, loaded from
 * the database once when the view model is built. Typing a name and pressing Return, or asking for
 * the current selection, resolves the text. An exact name match (ignoring case and trailing
 * spaces) is used as it stands. Otherwise the user is asked whether to create a new item with that
 * name. A newly created item is saved through LocationGenericGuiUpdater and appended to the cached
 * list, so later lookups find it without a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.LocationGenerics
{
    public class LocationGenericsToolParentChildListSelectorVM : AbstractScreenObjectListSelectorVM<WcfLocationGeneric>
    {
        private readonly Action<WcfLocationGeneric> mSelectedCallback;
        /// <summary>
        /// Raised when an item is picked, before the selection callback runs.
        /// </summary>
        public event EventHandler Finished;

        #region Construction
        /// <summary>
        /// selectedCallback gets the item the user taps or creates; initialSelectedId is the item
        /// selected at the start, if any.
        /// </summary>
        public LocationGenericsToolParentChildListSelectorVM(IDisplayManagerInfo info, Action<WcfLocationGeneric> selectedCallback, bool isReadOnly, int? initialSelectedId)
            : base(info, GetListOfItems(info.DbConnectionString), isReadOnly, initialSelectedId)
        {
            mSelectedCallback = selectedCallback;
        }

        /// <summary>
        /// Runs once, from the constructor's base call, so it is static and opens its own
        /// short-lived connection.
        /// </summary>
        private static IEnumerable<WcfLocationGeneric> GetListOfItems(System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            using (var con = DalFactory.GetDbConnection(dbConnectionString))
            {
                con.Open();
                return new LocationGenericDb(con).GetListOfAll(LocationGenericTypes.ToolParentChild);
            }
        }
        #endregion

        #region Clear
        protected override void ClearCommandExecute()
        {
            // Clearing the filter also clears the current item in the view, so nothing stays
            // selected.
            FilterText = null;
            ThreadHelper.MoveCurrentToOnUIThread(ScreenObjectsView, null);
        }

        protected override bool ClearCommandCanExecute()
        {
            return true;
        }
        #endregion

        #region Selected Command
        protected override void SelectedCommandExecute(WcfLocationGeneric x)
        {
            // Finished fires first, so listeners can close the picker before the callback acts on
            // the chosen item.
            Finished?.Invoke(this, EventArgs.Empty);
            mSelectedCallback?.Invoke(x);
        }
        #endregion

        #region FilterReturnPressCommand

        protected override ConditionLocations Location_FilterReturnPress => ConditionLocations.Invalid_LocationGenerics_ToolParentChildListSelector_FilterReturnPress;

        protected override void FilterReturnPressExecute(string filterText)
        {
            // Blank or whitespace-only text neither selects nor prompts.
            if (string.IsNullOrWhiteSpace(filterText))
            {
                return;
            }

          // Only a valid result is selected. If the user declines the prompt, or creation does not
          // finish, nothing is chosen.
          CreateNewWithPrompt((location, isValid) =>
            {
                if (isValid)
                {
                    SelectedCommandExecute(location);
                }
            });
        }
        #endregion

        /// <summary>
        /// Trailing whitespace is removed from FilterText itself, so the prompt and any new item
        /// use the trimmed text. For example, "Bench  " becomes "Bench" and then matches an item
        /// named "bench".
        /// </summary>
        private WcfLocationGeneric GetMatchForFilterText()
        {
            var text = FilterText?.TrimEnd();
            // When FilterText is null, the null-conditional expression yields null, ?? turns it
            // into false, and FilterText is left unchanged.
            if (!text?.Equals(FilterText) ?? false)
            {
                FilterText = text;
            }
            return mItems.FirstOrDefault(i => i.Name.Equals(FilterText, StringComparison.OrdinalIgnoreCase));

        }
        /// <summary>
        /// The callback receives the item and whether the result is usable. Empty filter text gives
        /// (null, true), meaning no selection is an accepted answer.
        /// </summary>
        public void GetCurrentSelection(Action<WcfLocationGeneric, bool> callback)
        {
            var match = GetMatchForFilterText();
            if (match != null)
            {
                callback.Invoke(match, true);
                return;
            }


            if (string.IsNullOrWhiteSpace(FilterText))
            {
                callback.Invoke(null, true);
                return;
            }

            // The match check in CreateNewWithPrompt repeats here harmlessly. It matters for the
            // Return-key path, which calls it directly.
            CreateNewWithPrompt(callback);            
        }

        private void CreateNewWithPrompt(Action<WcfLocationGeneric, bool> callback)
        {

                 var match = GetMatchForFilterText();
            if (match != null)
            {
                callback.Invoke(match, true);
                return;
            }

            // The dialog answers asynchronously, so the callback is passed on to
            // OnCreateNewPromptAnswer instead of being invoked here.
            new DialogOverlayVM(GUIStrings.Create + ": " + FilterText, mInfo, ans => OnCreateNewPromptAnswer(ans, callback)).Launch();

        }

        private void OnCreateNewPromptAnswer(bool answer, Action<WcfLocationGeneric, bool> callback)
        {
            WcfLocationGeneric theItem = null;
            // isValid turns true only after CreateNew returns. A declined prompt yields (null,
            // false), and so does a failed creation, if the error handler lets execution continue.
            bool isValid = false;

            if (answer)
            {
                mInfo.ErrorHandlerFactory.Get(() =>
                {
                    theItem = CreateNew(FilterText);
                    isValid = true;
                }, ConditionLocations.Invalid_LocationGenerics_ToolParentChildListSelector_OnCreateNewPromptAnswer_Edit).Invoke();
            }
            callback.Invoke(theItem, isValid);
        }

        private WcfLocationGeneric CreateNew(string name)
        {
            // The record is built with the ToolParentChild type so it belongs in this picker's
            // list.
            var theItemUpdate = new LocationGenericGuiUpdater(new WcfLocationGeneric(-1, name, LocationGenericTypes.ToolParentChild));
            theItemUpdate.Execute(mInfo);
            // Update is read after Execute because the updater may replace it with the copy
            // returned by the service.
            var theItem = theItemUpdate.Update;
            mItems.Add(theItem);
            return theItem;
        }
    }
}
