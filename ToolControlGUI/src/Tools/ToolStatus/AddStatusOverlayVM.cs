/*
 * Backs an overlay where the user turns statuses on and off for the tool held by a shared
 * status-change view model. The constructor snapshots the ids of the statuses that are active when
 * the overlay opens, and Undo uses that snapshot to restore them. The Save, OK, Undo and Close
 * commands are enabled according to the save-mode flag and the selected tool's IsChanged state.
 * Save and OK only finish the overlay, because the edits already live on the shared StatusChange
 * object. While the overlay is open it listens for tool update events on a background thread, and
 * it cancels itself if the selected tool is updated elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class AddStatusOverlayVM : AbstractOverlayVM
    {
        public ToolChangeStatusVM StatusChange { get; }
        public ToolIdCardVM ToolIdCard { get; }

        /// <summary>
        /// When true, Save and Close are offered and Undo needs pending changes. When false, only
        /// OK applies and Undo is always enabled.
        /// </summary>
        private bool mSaveMode;
        private readonly List<int> mStartingActiveStatusIds;

        public AddStatusOverlayVM(IDisplayManagerInfo info, ToolChangeStatusVM statusChangeVM, ToolIdCardVM toolIdCard, bool saveMode, Action<OverlayFinishTypes> onFinishedCallback = null)
            : base(info, 0, onFinishedCallback)
        {
            // Captured once, before any edits in this overlay. Undo therefore always returns to
            // the state at opening, even after later toggles.
            mStartingActiveStatusIds = statusChangeVM.ToolStatusesCollection.Where(ts => ts.IsActive).Select(ts => ts.StatusType.Id).ToList();

            StatusChange = statusChangeVM;
            ToolIdCard = toolIdCard;
            mSaveMode = saveMode;

            SaveChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlayVM_SaveChangesCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => SaveChangesCommandsCanExecute(),
                ExecuteDelegate = x => { SaveChangesCommandExecute(); }
            };
            OkChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlayVM_OkChangesCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => OkChangesCommandsCanExecute(),
                ExecuteDelegate = x => { OkChangesCommandExecute(); }
            };
            UndoChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlayVM_UndoChangesCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => UndoChangesCommandsCanExecute(),
                ExecuteDelegate = x => { UndoChangesCommandExecute(); }
            };
            CloseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlayVM_CloseCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CloseCommandsCanExecute(),
                ExecuteDelegate = x => { CloseCommandExecute(); }
            };

            // The third argument keeps a strong reference to this subscriber. The subscription
            // therefore lasts until OnFinished unsubscribes.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread, true);
        }

        protected override void OnFinished()
        {
            // Unsubscribing before the base finish stops later update events from reaching an
            // overlay that has already closed. Save and OK both come through here.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            base.OnFinished();
        }

        private void OnToolUpdateEvent(object item)
        {
            // The payload must be a list of changed tool ids. Any other payload, or a list without
            // the selected tool, is ignored. For example, a payload of [5, 9] closes the overlay
            // only when the selected tool's id is 5 or 9.
            if (!(item is List<int> toolIdChged) || !toolIdChged.Contains(StatusChange.SelectedToolDisplay.Id))
            {
                return;
            }

            // The tool shown here was updated while the overlay was open, so the overlay is
            // cancelled with a Simple finish.
            HardCancel(OverlayFinishTypes.Simple);
        }

        #region Commands

        #region Save changes

        public ICommand SaveChangesCommand { get; }

        private void SaveChangesCommandExecute()
        {
            OnFinished();
        }

        private bool SaveChangesCommandsCanExecute()
        {
            // Close uses this same test to decide whether to ask about unsaved changes.
            return mSaveMode && StatusChange.SelectedToolDisplay.IsChanged;
        }

        #endregion

        #region Ok changes

        public ICommand OkChangesCommand { get; }

        private void OkChangesCommandExecute()
        {
            OnFinished();
        }

        private bool OkChangesCommandsCanExecute()
        {
            // Only one of OK or Save can be enabled at a time, because they test the save-mode
            // flag in opposite ways.
            return !mSaveMode;
        }

        #endregion

        #region Undo changes

        public ICommand UndoChangesCommand { get; }

        private bool UndoChangesCommandsCanExecute()
        {
            // Outside save mode, Undo is always allowed. In save mode, it needs unsaved changes on
            // the selected tool.
            return !mSaveMode || StatusChange.SelectedToolDisplay.IsChanged;
        }

        /// <summary>
        /// Works in two passes. First it re-activates each starting status that is now inactive or
        /// missing. Then it clears every active status whose id is not in the snapshot. Example: if
        /// the tool started with statuses {2, 4} and the user removed 4 and added 7, status 4 is
        /// re-activated and status 7 is cleared.
        /// </summary>
        private void UndoChangesCommandExecute()
        {
            // Both passes run over this fixed list rather than over the live collection that
            // ActivateStatus and Clear act on.
            var statusListCopy = StatusChange.ToolStatusesCollection.ToList();

            //reinstate the statuses already on the tool
            mStartingActiveStatusIds.Select(id => (id, statusListCopy.FirstOrDefault(s => s.StatusType.Id == id)))
                                    .ToList()
                                    .ForEach(x =>
                                     {
                                         // Item2 is null when the starting status has no entry in
                                         // the list. In that case the status is activated with a
                                         // null employee. Otherwise the entry's own employee is
                                         // reused.
                                         if (x.Item2?.IsActive != true)
                                         {
                                             StatusChange.SelectedToolDisplay.ActivateStatus((ToolStatuses) x.Item1, x.Item2?.Employee);
                                         }
                                     });

            //remove all statuses we may have picked while in this overlay
            statusListCopy.Where(s => s.IsActive && !mStartingActiveStatusIds.Contains(s.StatusType.Id)).ToList().ForEach(s => s.Clear());
        }

        #endregion

        #region Close

        public ICommand CloseCommand { get; }

        private bool CloseCommandsCanExecute()
        {
            // Close exists only in save mode. Outside it, the overlay is left through OK.
            return mSaveMode;
        }

        private void CloseCommandExecute()
        {
            // The dialog result has three outcomes. True saves and finishes, false discards
            // through HardCancel, and null leaves the overlay open.
            if (SaveChangesCommandsCanExecute())
            {
                Log.Write("Unsaved changes, asking user to confirm close");
                new DialogUnsavedChangesVM(Info, saveChanges =>
                {
                    if (saveChanges == true)
                    {
                        Log.Write("User selected save changes");
                        SaveChangesCommandExecute();
                    }
                    else if (saveChanges == false)
                    {
                        Log.Write("User selected discard changes");
                        HardCancel(OverlayFinishTypes.Simple);
                    }
                    else
                    {
                        Log.Write("User selected return to screen");
                    }
                }).Launch();
            }
            else
            {
                // With nothing unsaved, the overlay closes straight away without a prompt.
                HardCancel(OverlayFinishTypes.Simple);
            }
        }

        #endregion

        #endregion
    }
}
