/*
 * Diffs an incoming group against the stored one and returns event-log entries for creation,
 * activation state, name and home location. Every entry uses the actor and time from LogInfo.
 */
using System.Collections.Generic;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class GroupChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfGroup update, WcfGroup old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(GroupLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                logs.Add(GroupLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                old = new WcfGroup { Id = update.Id, Deactivated = false, HomeLocationId = update.HomeLocationId };
            }
            if (update.Deactivated && !old.Deactivated)
                logs.Add(GroupLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            if (!update.Deactivated && old.Deactivated)
                logs.Add(GroupLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            if (update.Name != old.Name)
                logs.Add(GroupLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Name, update.Name));
            // A home-location move is logged as a removal from the old location followed by an
            // addition to the new one.
            if (update.HomeLocationId != old.HomeLocationId)
            {
                logs.Add(GroupLogBuilder.HomeLocationRemoved(info.LogTime, info.EmployeeId, update.Id, old.HomeLocationId));
                logs.Add(GroupLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
            }
            return logs;
        }
    }
}
