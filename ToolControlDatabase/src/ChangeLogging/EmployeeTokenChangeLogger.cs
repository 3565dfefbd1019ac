/*
 * Produces exactly one event-log entry for an employee-token write. Each of its three branches
 * adds a single entry, so the list is never empty.
 */
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class EmployeeTokenChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfEmployeeToken token, WcfEmployeeToken old, LogInfo logInfo)
        {
            var logs = new List<WcfEventLog>();
            // Deletion is checked first and wins even when no stored token exists. Add and update
            // entries record the new NotBefore and Expires times as text; the stored token's
            // values are never read.
            if (token.IsDeleted)
                logs.Add(EmployeeTokenLogBuilder.Delete(logInfo.LogTime, logInfo.EmployeeId, token.EmployeeId));
            else if (old is null)
                logs.Add(EmployeeTokenLogBuilder.Add(logInfo.LogTime, logInfo.EmployeeId, token.EmployeeId, token.NotBeforeDateTime.ToString(), token.ExpiresDateTime.ToString()));
            else
                logs.Add(EmployeeTokenLogBuilder.Update(logInfo.LogTime, logInfo.EmployeeId, token.EmployeeId, token.NotBeforeDateTime.ToString(), token.ExpiresDateTime.ToString()));
            return logs;
        }
    }
}
