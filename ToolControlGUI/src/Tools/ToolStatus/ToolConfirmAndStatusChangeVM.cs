using System;
using System.Windows.Input;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolStatus
{
    /// <summary>
    /// This class displays a full screen overlay that confirms the scanned serial number, and displays a list of any 
    /// scanned items that have status for tool owners to review.
    /// </summary>
    public class ToolConfirmAndStatusChangeVM : AbstractOverlayVM
    {
        #region Private Fields
        /// <summary>
        /// Receives the tool and true when changes are saved, or false after they were undone.
        /// </summary>
        private readonly Action<ToolDisplay, bool> mCallback;
        private readonly ToolDisplay mTool;
        #endregion
        #region Public Python Interface Properties 
        /// <summary>
        /// Required by python interface methods; do not delete without updating python
        /// </summary>
        public ToolChangeStatusVM StatusChange { get; }

        public ToolIdCardVM IdCard { get; }
        #endregion Python Interface & Updated Data

        #region Commands

        public ICommand SaveChangesCommand { get; }

        public ICommand UndoChangesCommand { get; }

        #endregion Commands

        /// <summary>
        /// Required by Python interface methods; do not delete without updating python.
        /// </summary>
        public ToolConfirmAndStatusChangeVM(ToolDisplay returnTool, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache, bool[] toolPermissions,
            Action<ToolDisplay, bool> callback, int inactivityTimeoutSeconds = 0) : base(info, inactivityTimeoutSeconds)
        {
            // Fields are set before the status pages are built because the callbacks and commands
            // below read mTool.
            mCallback = callback;
            mTool = returnTool;
            StatusChange = new ToolChangeStatusVM(Info, toolDisplayCache);
            StatusChange.ChangeTool(mTool, toolPermissions);
            StatusChange.CreateViews();
            // when camera image taken while pages are shown, then refresh the pages
            mTool.ChangedCallbacks.Add("ToolConfirmAndStatusChangeVM", ts => StatusChange.Refresh());
            IdCard = new ToolIdCardVM(info);
            IdCard.ChangeSelection(mTool.MasterTool, mTool.HomeLocationPath);
            // Save and Undo both finish the overlay and report back once; CanExecute is always
            // true, so neither is ever disabled.
            SaveChangesCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeVM_SaveChangesCommand,
                HandlerType.DisplayOverlay_Background,
                true)
            {
                CanExecuteDelegate = o => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = o => SaveChangesCommandExecute()
            };
            UndoChangesCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.ToolConfirmAndStatusChangeVM_UndoChangesCommand,
                HandlerType.DisplayOverlay_Background,
                true)
            {
                CanExecuteDelegate = o => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = o => UndoChangesCommandExecute()
            };
        }

        #region Public Methods

        /// <summary>
        /// Called when the overlay is showing
        /// </summary>
        public override void Activate()
        {
            // The returned-item sound plays before base activation, when the overlay is shown.
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.MNU_ITEM_RETURNED));
            base.Activate();
        }

        #endregion
        #region Private Methods

        protected override void OnFinished()
        {
            // Unhooks the refresh callback before the base class closes the overlay, so later tool
            // changes no longer touch these pages.
            mTool.ChangedCallbacks.Remove("ToolConfirmAndStatusChangeVM");
            base.OnFinished();
        }

        /// <summary>
        /// Finishes first so the refresh callback is removed before the caller sees the tool and
        /// acts on it.
        /// </summary>
        private void SaveChangesCommandExecute()
        {
            OnFinished();
            mCallback?.Invoke(mTool, true);
        }

        private bool SaveUndoChangesCommandsCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Revert status values to original
        /// </summary>
        private void UndoChangesCommandExecute()
        {
            // Be careful not to change the status back unless in these screens!  OnServiceDue and other things can
            //  affect status of something from historical transactions, not just today.
            mTool.UndoStatusChanges();
            // The status is reverted before finishing, so the caller receives the tool already
            // restored together with false.
            OnFinished();
            mCallback?.Invoke(mTool, false);
        }
        #endregion Private methods
    }
}
