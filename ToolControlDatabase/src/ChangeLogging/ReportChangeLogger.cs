using System;
using System.Collections.Generic;
using ToolControlOperations;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    /// <summary>
    /// Contains extension method that logs only the change specified in the WcfReport.
    /// </summary>
    public static class ReportChangeLogger
    {
        /// <summary>
        /// Determines difference between update and old and generates event logs for each value changed
        /// </summary>
        /// <param name="update">Changes to save</param>
        /// <param name="old">Current values</param>
        /// <returns>Returns list of wcfEventLogs for changes between update and old</returns>
        public static List<WcfEventLog> LogChanges(this WcfReport update, WcfReport old, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();
            // Only shared reports are audited. Any report with an owner returns an empty list, so
            // the later Owner == null test always holds.
            if (update.Owner != null) // no custom reports
            {
                return logs;
            }
            if (update.Delete)
            {
                logs.Add(ReportLogBuilder.Deleted(info.LogTime,
                    info.EmployeeId, update.Id, update.Name));
                // Deleted
                return logs;
            }
            if (update.Owner == null)
            {
                // A report that previously had an owner and is now shared is logged as added, just
                // like a brand-new report.
                if (old == null || old.Owner != null)
                {
                    logs.Add(ReportLogBuilder.Added(info.LogTime,
                    info.EmployeeId, update.Id, update.Name));
                    if (old == null)
                    {
                        // To prevent null reference logging possibilites, set old to the new values
                        old = new WcfReport(update.Id, string.Empty, string.Empty, update.ReportType, update.Owner, string.Empty, false);
                    }
                }
            }
            // Report name
            if (!update.Name.Equals(old.Name, StringComparison.OrdinalIgnoreCase))
            {
                logs.Add(ReportLogBuilder.NameChanged(info.LogTime,
                info.EmployeeId, update.Id, old.Name, update.Name));
            }
            // Report description
            if (!update.Description.Equals(old.Description, StringComparison.OrdinalIgnoreCase))
            {
                logs.Add(ReportLogBuilder.DescriptionChanged(info.LogTime,
                    info.EmployeeId, update.Id, old.Description, update.Description));
            }
            // Report data
            if (update.Data != null && old.Data != null && !update.Data.Equals(old.Data, StringComparison.OrdinalIgnoreCase))
            {
                logs.Add(ReportLogBuilder.DataChanged(info.LogTime,
                    info.EmployeeId, update.Id, update.Name));
            }
            return logs;
        }
    }
}
