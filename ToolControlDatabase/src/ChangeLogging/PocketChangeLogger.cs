using System.Collections.Generic;
using ToolControlOperations;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    /// <summary>
    /// Logs changes when updating a WcfPocket
    /// </summary>
    public static class PocketChangeLogger
    {
        /// <summary>
        /// Determines difference between update and old and generates event logs for each value changed
        /// </summary>
        /// <param name="update">Changes to save</param>
        /// <param name="old">Current values</param>
        /// <returns>Returns list of wcfEventLogs for changes between update and old</returns>
        public static List<WcfEventLog> LogChanges(this WcfPocket update, WcfPocket old, int parentLocationId, int? currentToolId, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();
            // A pocket is logged only on edits. Creation writes no entry.
            if (old == null)
            {
                // This is a new pocket, there is nothing to log
                return logs;
            }
            // Pocket number and other characteristics of pockets like width and height are not editable
            // Tolerance
            if (update.Tolerance != old.Tolerance)
            {
                // A null tolerance on either side is shown as the empty symbol, so a value set to
                // or cleared from null still reads clearly in the log.
                logs.Add(PocketLogBuilder.ToleranceChanged(info.LogTime, info.EmployeeId, update.ID, update.LocationID, parentLocationId, currentToolId, update.Drawer, old.Tolerance?.ToString() ?? ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL, update.Tolerance?.ToString() ?? ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL));
            }

            return logs;
        }
    }
}
