/*
 * Shows an overlay for editing the statuses of one tool being dropped off. When it closes, it
 * reports back through the callback: true means the edits were kept, and false means every
 * non-protected status was undone first. Closing always runs OnFinished before the callback.
 */
using Common;
using System;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools.ToolDropOff
{
    /// <summary>
    /// Works on the single tool it is given. The edit controls come from the ToolChangeVM built in
    /// the constructor.
    /// </summary>
    public class DropoffReasonSelectVM : AbstractToolOverlayVM
    {
        private IDisplayManagerInfo mInfo;
        private Action<ToolDisplay, bool> mCallback;
        private ToolDisplay mTool;
        public DropoffReasonSelectVM(ToolDisplay returnTool, IDisplayManagerInfo info, Action<ToolDisplay, bool> callback)
            : base(info, false, true, true)
        {
            mInfo = info;
            mCallback = callback;
            mTool = returnTool;
            // Passes the DropOffBoxTool value of StatusTypeSupportedDevices, cast to int, as the
            // device type for the status editor.
            ToolChangeVM = new ToolChangeVM(info, info.CurrentEmployee, true, (int)ToolControlSystem.Enums.StatusTypeSupportedDevices.DropOffBoxTool);
            // Selects the returned tool before the overlay is published, so the overlay opens
            // already showing it.
            SelectedToolChanged(mTool);

            mInfo.EventManager.GetEvent<OverlayRequestEvent>()
                            .Publish(this);
        }
        /// <summary>
        /// Left empty because the overlay handles only mTool, so a selection change from the base
        /// class does nothing.
        /// </summary>
        protected override void ChangeSelectedTool(object collectionCurrentSelection)
        {
        }
        protected override void SaveChangesCommandExecute()
        {
            OnFinished();
            mCallback?.Invoke(mTool, true);
        }
        protected override bool SaveUndoChangesCommandsCanExecute()
        {
            return true;
        }
        protected override void UndoChangesCommandExecute()
        {
            // ToList takes a snapshot first, so the loop walks a fixed list even if Undo changes
            // ToolStatuses. Protected statuses are skipped and keep their current state.
            foreach(var toolStatus in mTool.ToolStatuses.Where(ts => !ts.StatusType.Protected).ToList())
            {
                toolStatus.Undo();
            }
            OnFinished();
            mCallback?.Invoke(mTool, false);
        }
    }
}
