/*
 * Extension methods that open quick status editors for a tool display and undo its unprotected
 * status changes. Both launchers return at once for a null display.
 */
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    public static class ToolDisplayExtensions
    {
        public static void LaunchQuickStatusEditor(this ToolDisplay toolDisplay, IDisplayManagerInfo info)
        {
            if (toolDisplay == null)
                return;

            var toolCommit = new CommitToolOverlayVM(info, info.CurrentEmployee, toolDisplay.Id, statusEditOnly: true);
            // The callback saves unless the status edit was cancelled. It then always hard-cancels
            // the commit overlay, whether or not it saved.
            toolCommit.ToolChangeVM.StatusChange.AddStatusLaunch(true, finishType =>
            {
                if (!finishType.IsCancelled())
                {
                    toolCommit.SaveChangesCommand.Execute(null);
                }

                toolCommit.HardCancel(OverlayFinishTypes.Cancelled_ExitRequest);
            });
        }

        public static void LaunchQuickStatusSessionEditor(this ToolDisplay toolDisplay, IDisplayManagerInfo info)
        {
            if (toolDisplay == null)
                return;

            var toolEdit = new ToolChangeVM(info, info.CurrentEmployee, hasSessionStatusCommit: true);
            toolEdit.SelectedToolChanged(toolDisplay, null);
            // The callback is keyed by this method's name, refreshing the editor whenever the tool
            // changes. It is removed before the editor is disposed when the status editor closes.
            toolDisplay.ChangedCallbacks.Add(nameof(LaunchQuickStatusSessionEditor), _ => toolEdit.Refresh());
            toolEdit.StatusChange.AddStatusLaunch(false, _ =>
            {
                toolDisplay.ChangedCallbacks.Remove(nameof(LaunchQuickStatusSessionEditor));
                toolEdit.Dispose();
            });
        }

        /// <summary>
        /// Undoes the status changes made on the tool since it was loaded, as the drop-off tool
        /// display does; protected statuses are left as they are.
        /// </summary>
        public static void UndoStatusChanges(this ToolDisplay toolDisplay)
        {
            // The matches are copied to a list before Undo runs, so the loop does not enumerate
            // the collection while it changes. Unlike the launchers, a null display is not checked
            // here.
            foreach (var toolStatus in toolDisplay.ToolStatusesCollection.Where(ts => !ts.StatusType.Protected).ToList())
            {
                toolStatus.Undo();
            }
        }
    }
}
