/*
 * A generic two-list tool selector. The constructor copies the not-selected and selected sequences
 * into observable collections and wraps each one in its own collection view, then wires the
 * commands that move tools between the two lists. Select and clear move one tool, while select all
 * and clear all move every tool at once. Edit opens a session overlay for a plain ToolDisplay, or
 * toggles the selection for bags and personal drop-offs. Finishing hands a list copy of the
 * selected tools to the accept callback and then closes, while cancelling hands it null.
 * Subclasses change behaviour by overriding the virtual execute methods and the special-function
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.InProcess;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Selectors
{
    public class ToolSelectVM<T> : AbstractToolSelectVM
        where T: class, IToolDisplay
    {
        public ToolSelectVM(
            IDisplayManagerInfo info,
            string title,
            string notSelectedLabel,
            string selectedLabel,
            IEnumerable<T> notSelectedTools,
            IEnumerable<T> selectedTools = null,
            string finishLabel = null,
            Action<List<T>> acceptCallback = null,
            Func<T, bool> canSelectCallback = null,
            bool selectAllEnabled = false,
            bool speakUserInstructions = false,
            string noItemsToFilterText = null,
            Action<OverlayFinishTypes> onFinishedCallback = null)
            : base(title, info, onFinishedCallback)
        {
            // Fixed at construction. SpecialFunctionCommand uses it to stay disabled in desktop
            // mode.
            DesktopMode = info.GuiType.UseToolSelectDesktopMode();
            SelectAllEnabled = selectAllEnabled;
            mSpeakUserInstructions = speakUserInstructions;
            
            // This is true only when neither input holds any item. For example, a null
            // not-selected list with two selected tools gives false, and two empty lists give
            // true. Count() reads each sequence here, and ToList reads it again below.
            ItemsIsEmpty = (notSelectedTools == null || notSelectedTools.Count() <= 0) && !(selectedTools != null ? selectedTools.Count() > 0 : false);
            // When the caller gives no text, the generic "none available" string is used. Activate
            // speaks this text instead of the instructions when the selector has no items.
            NoItemsToFilter = noItemsToFilterText ?? GUIStrings.NoneAvailable;
            NotSelectedLabel = notSelectedLabel;
            SelectedLabel = selectedLabel;
            FinishLabel = finishLabel;

            //The overlay's OkCommandExecute is overridden by AcceptResults so that the users do not 
            //have to click OK twice when selecting tools in the list.
            using (var db = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                // The connection is opened only to build the display cache. Only the header getter
                // delegate is kept once the using block disposes the connection.
                db.Open();
                ToolDisplayCache displayCache = new ToolDisplayCache(db, info.UserDefinedFieldCache);
                mPrimaryHeaderGetter = displayCache.PrimaryHeaderGetter;
            }

            // Null inputs become empty lists, so the collections built below are never null.
            var selectedToolsList = selectedTools?.ToList() ?? new List<T>();
            var notSelectedToolsList = notSelectedTools?.ToList() ?? new List<T>();
            
            // The observable collections and their views are created through the UI-thread helper,
            // because WPF collection views bound to controls belong to the dispatcher thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                SelectedCollection = new ObservableCollectionRange<T>(selectedToolsList);
                // Each list gets its own CollectionViewSource, so sorting or filtering one view
                // does not affect the other list.
                mSelectedCollectionViewSource = new CollectionViewSource() { Source = SelectedCollection };
                SelectedCollectionView = mSelectedCollectionViewSource.View;

                NotSelectedCollection = new ObservableCollectionRange<T>(notSelectedToolsList);
                mNotSelectedCollectionViewSource = new CollectionViewSource() { Source = NotSelectedCollection };
                NotSelectedCollectionView = mNotSelectedCollectionViewSource.View;
            });


            //We need to store the callback first so that we can call it when the user
            //accepts the tools, but before the view closes
            mAcceptCallback = acceptCallback;
            // Select all and clear all share the SelectAllEnabled gate, so both bulk commands are
            // always enabled or disabled together.
            SelectAllCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_SelectAll, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => SelectAllEnabled,
                ExecuteDelegate = x => SelectAllCommandExecute()
            };
            // The command parameter is cast with "as", so a parameter that is not a T reaches the
            // callback and SelectCommandExecute as null. Without a callback, every item can be
            // selected.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_Select, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => canSelectCallback?.Invoke(x as T) ?? true,
                ExecuteDelegate = x => SelectCommandExecute(x as T)
            };
            ClearAllCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_ClearAll, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => SelectAllEnabled,
                ExecuteDelegate = x => ClearAllCommandExecute()
            };
            // Clear is always enabled. ClearCommandExecute ignores a null or wrongly typed
            // parameter.
            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_Clear, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ClearCommandExecute(x as T)
            };
            EditNotSelectedInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_EditNotSelectedInstance, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => canSelectCallback?.Invoke(x as T) ?? true, //The Edit buttons are only enabled if the item can be selected
                ExecuteDelegate = x => EditNotSelectedInstanceCommandExecute((T)x)
            };
            EditSelectedInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_EditSelectedInstance, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => canSelectCallback?.Invoke(x as T) ?? true, //The Edit buttons are only enabled if the item can be selected
                ExecuteDelegate = x => EditSelectedInstanceCommandExecute(x as T)
            };
            // This command is enabled only outside desktop mode and only when a subclass overrides
            // SpecialFunctionCommandCanExecute to return true. The base version returns false, so
            // the command starts disabled.
            SpecialFunctionCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelectVM_SpecialFunction, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => !DesktopMode && SpecialFunctionCommandCanExecute,
                ExecuteDelegate = x => SpecialFunctionCommandExecute()
            };
        }

        /// <summary>
        /// When speaking is on, this publishes a single-play sound request before the base
        /// activation. The text is NoItemsToFilter if the selector has nothing in either list, and
        /// the user instructions otherwise.
        /// </summary>
        public override void Activate()
        {
            if(mSpeakUserInstructions)
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(SoundFiles.None, (ItemsIsEmpty ? NoItemsToFilter : UserInstructions), SoundInfo.PlayOptions.Once));
            }

            base.Activate();
        }


        public string NoItemsToFilter { get; }

        /// <summary>
        /// The change notification fires only on a real change. Within this class the value is set
        /// only in the constructor, because moving tools between the lists does not change whether
        /// any exist.
        /// </summary>
        public bool ItemsIsEmpty
        {
            get => mItemsIsEmpty;
            set
            {
                if(mItemsIsEmpty != value)
                {
                    mItemsIsEmpty = value;
                    OnPropertyChanged(nameof(ItemsIsEmpty));
                }
            }
        }

        public override bool DesktopMode { get; }

        public override string NotSelectedLabel { get;}
        public override string SelectedLabel { get; }

        /// <summary>
        /// The cached getter is called on every read, so the header is never stored here.
        /// </summary>
        public override string PrimaryHeader => mPrimaryHeaderGetter.Invoke();
        private bool mItemsIsEmpty;
        private Func<string> mPrimaryHeaderGetter;

        public override ICollectionView NotSelectedCollectionView { get; protected set; }

        /// <summary>
        /// Protected so that subclasses can change the list directly from their overridden execute
        /// methods.
        /// </summary>
        protected ObservableCollectionRange<T> NotSelectedCollection;
        private CollectionViewSource mNotSelectedCollectionViewSource;

        public override ICollectionView SelectedCollectionView { get; protected set; }

        protected ObservableCollectionRange<T> SelectedCollection;
        private CollectionViewSource mSelectedCollectionViewSource;

        public bool SelectAllEnabled { get; }

        public override ICommand SelectAllCommand { get; }
        protected virtual void SelectAllCommandExecute()
        {
            // Except drops the items that are already selected, and it also removes duplicates.
            // For example, not-selected {A,B} and selected {B} add only A, so selected becomes
            // {B,A} and the not-selected list is emptied.
            SelectedCollection.AddRange(NotSelectedCollection.Except(SelectedCollection).ToList(), false);
            NotSelectedCollection.Clear();
        }

        public override ICommand SelectCommand { get; }
        /// <summary>
        /// A null tool is ignored. The tool is added even if it was never in the not-selected list,
        /// and the Contains check stops it from being added twice.
        /// </summary>
        protected virtual void SelectCommandExecute(T tool)
        {
            if(tool != null)
            {
                NotSelectedCollection.Remove(tool);
                if (!SelectedCollection.Contains(tool))
                {
                    SelectedCollection.Add(tool);
                }
            }
        }

        private readonly Action<List<T>> mAcceptCallback;
        private readonly bool mSpeakUserInstructions;

        public override ICommand ClearAllCommand { get; }
        protected virtual void ClearAllCommandExecute()
        {
            // This mirrors select all. For example, selected {A,B} and not-selected {B} move only
            // A back, so not-selected becomes {B,A}.
            NotSelectedCollection.AddRange(SelectedCollection.Except(NotSelectedCollection).ToList(), false);
            SelectedCollection.Clear();
        }

        public override ICommand ClearCommand { get; }
        /// <summary>
        /// A null tool is ignored. The Contains check stops a tool from appearing twice in the
        /// not-selected list.
        /// </summary>
        protected virtual void ClearCommandExecute(T tool)
        {
            if(tool != null)
            {
                SelectedCollection.Remove(tool);
                if (!NotSelectedCollection.Contains(tool))
                {
                    NotSelectedCollection.Add(tool);
                }
            }
        }

        public override string FinishLabel { get; }
        
        /// <summary>
        /// Finishing goes straight to AcceptResults, so one finish action both delivers the
        /// selection and closes the overlay.
        /// </summary>
        protected override void FinishCommandExecute()
        {
            AcceptResults();
        }

        protected virtual void AcceptResults()
        {
            // ToList hands the callback a snapshot that later changes to SelectedCollection cannot
            // affect. The callback runs before OnFinished closes the overlay.
            mAcceptCallback?.Invoke(SelectedCollection.ToList());
            OnFinished();
        }

        /// <summary>
        /// Finishing is always allowed. An empty selection reaches the callback as an empty list,
        /// which is distinct from the null sent on cancel.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        protected override void CancelCommandExecute()
        {
            // Null tells the accept callback that the user cancelled. This happens before the base
            // cancel runs.
            mAcceptCallback?.Invoke(null);
            base.CancelCommandExecute();
        }

        public override ICommand EditNotSelectedInstanceCommand { get; }
        protected virtual void EditNotSelectedInstanceCommandExecute(T tool)
        {
            DefaultEditInstance(tool, false);
        }

        public override ICommand EditSelectedInstanceCommand { get; }
        protected virtual void EditSelectedInstanceCommandExecute(T tool)
        {
            DefaultEditInstance(tool, true);
        }

        /// <summary>
        /// This routes an edit by the item's runtime type. The drop-off and bag cases come before
        /// the ToolDisplay case, so an item of either type toggles its selection even if it is also
        /// a ToolDisplay. The itemSelected flag says which list the item came from, so toggling
        /// clears a selected item and selects a not-selected one.
        /// </summary>
        private void DefaultEditInstance(T item, bool itemSelected)
        {
            //Changes SelectCommandExecute to ClearCommandExecute and
            //Changes ClearCommandExecute to SelectCommandExecute
            void SelectOrClear()
            {
                if(itemSelected)
                {
                    ClearCommandExecute(item);
                }
                else
                {
                    SelectCommandExecute(item);
                }
            }
            
            switch (item)
            {
                case null:
                    Log.Write(Log.Type.ERROR, "Unexpected NULL value");
                    break;
                case DropOffPersonalTool _:
                case ToolDisplayBag _:
                    SelectOrClear();
                    break;
                case ToolDisplay toolDisplay:
                    // This opens the session overlay for the current employee and the tool. The
                    // selection itself is not changed.
                    new SessionToolOverlayVM(Info,Info.CurrentEmployee, toolDisplay, false, true).Launch();
                    break;
                // An unknown IToolDisplay type is logged, and its selection is still toggled so
                // that the edit button does something.
                default:
                    Log.Write(Log.Type.ERROR, "NotImplemented IToolDisplay type");
                    SelectOrClear();
                    break;
            }
        }

        /// <summary>
        /// The base class shows no special-function label, which matches its command being
        /// disabled.
        /// </summary>
        public override string SpecialFunctionLabel => null;

        public override ICommand SpecialFunctionCommand { get; }

        protected virtual bool SpecialFunctionCommandCanExecute => false;

        protected virtual void SpecialFunctionCommandExecute()
        {
            
        }
    }
}
