/*
 * Turns an employee-access update into at most one event-log entry: added, deleted or password
 * changed. The acting employee comes from LogInfo, and the affected employee's home location is
 * passed in by the caller.
 */
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class EmployeeAccessChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfEmployeeAccess update, WcfEmployeeAccess old, int employeeHomeLocationId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                // A delete request for access that was never stored logs nothing. A new record
                // logs only "added", even when it also carries a hash and salt.
                if (update.Delete)
                    return logs;
                logs.Add(EmployeeAccessLogBuilder.Added(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
                old = new WcfEmployeeAccess { EmployeeId = update.EmployeeId };
            }
            else if (update.Delete)
                logs.Add(EmployeeAccessLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
            else if (update.PwHash != old.PwHash || update.PwSalt != old.PwSalt)
                logs.Add(EmployeeAccessLogBuilder.PasswordChanged(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
            return logs;
        }
    }
}
