/*
 * Observes a task that the caller does not await, turning any failure into a log entry and an
 * error message overlay. A ToolControlException shows its own message. Any other exception is
 * wrapped in a ConditionInfo with UnhandledException and the caller-supplied location. Both
 * display strings append the same fixed version tag.
 */
using System;
using System.Threading.Tasks;

using Common;

using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public static class TaskUtilities
    {
        /// <summary>
        /// async void on purpose: this is the end point for unobserved tasks. Every exception is
        /// caught here so none reaches the synchronization context and crashes the app.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task, IDisplayManagerInfo info, ConditionLocations location)
        {
            try
            {
                await task;
            }
            catch (ToolControlException tce)
            {
                // Domain exceptions are logged as they are, with no condition code added.
                Log.Write(tce);
                new MessageOverlayVM(
                    messageText: DisplayStringForToolControlException(tce),
                    info: info,
                    iconType: ToolControlGUI.IconType.Error).Launch();
            }
            catch (Exception e)
            {
                // The location passed in by the caller tags the condition, so the message points
                // to where the task was started, not where it failed.
                ConditionInfo info2 = new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message);
                Log.Write(Log.Type.Error, $"{info2.DevInfo()}: {e}");
                new MessageOverlayVM(
                    messageText: DisplayStringForConditionInfo(info2),
                    info: info,
                    iconType: ToolControlGUI.IconType.Error).Launch();
            }
        }

        public static string DisplayStringForToolControlException(ToolControlException te) => $"{te.Message} (Ver:9.8.4.1116)";

        /// <summary>
        /// The shown text is the ConditionInfo's DevInfo, the same text that prefixes the log line.
        /// </summary>
        public static string DisplayStringForConditionInfo(ConditionInfo info) => $"{info.DevInfo()} (Ver:9.8.4.1116)";
    }
}
