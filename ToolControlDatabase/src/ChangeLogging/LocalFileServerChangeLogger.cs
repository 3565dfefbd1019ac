/*
 * Builds event-log entries for a local file server record: added or deleted, then path and notes
 * changes. Path and notes entries record only the new value.
 */
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class LocalFileServerChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfLocalFileServer update, WcfLocalFileServer old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(LocalFileServerLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.ServerPath));
                old = new WcfLocalFileServer { Id = update.Id, ServerPath = update.ServerPath };
            }
            else if (update.Delete)
                logs.Add(LocalFileServerLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.ServerPath));

            // The deleted entry, when logged, uses the update's path, not the stored one.
            if (update.ServerPath != old.ServerPath)
                logs.Add(LocalFileServerLogBuilder.PathChanged(info.LogTime, info.EmployeeId, update.Id, update.ServerPath));

            if (update.Notes != old.Notes)
                logs.Add(LocalFileServerLogBuilder.NotesChanged(info.LogTime, info.EmployeeId, update.Id, update.Notes));

            return logs;
        }
    }
}
