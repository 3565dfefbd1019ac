/*
 * Logs a location template being added or deleted. Changes to other fields of an existing template
 * produce no entry.
 */
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class LocationTemplateChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfTemplateUpdate update, WcfTemplateUpdate old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // The deleted entry takes its name from the stored template, not from the update.
            if (old == null)
            {
                logs.Add(LocationTemplateLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                old = new WcfTemplateUpdate { Id = update.Id };
            }
            else if (update.Delete)
                logs.Add(LocationTemplateLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, old.Name));
            return logs;
        }
    }
}
