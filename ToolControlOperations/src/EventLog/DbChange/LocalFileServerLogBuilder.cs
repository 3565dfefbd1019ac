/*
 * Creates WcfEventLog entries for adding, deleting and editing a local file server record, one
 * static factory per action. Each entry uses EventLog.ROOT_LOCATION_ID as its source parent rather
 * than a real location, points at the server through DataType LocalFileServers and DataIDIs, and
 * puts the one text value the action concerns into Data. A null eventTime becomes the current UTC
 * time.
 */
namespace ToolControlOperations.EventLog.DbChange
{
    using System;
    using global::ToolControlSystem.Enums;
    using global::ToolControlSystem.Wcf;

    /// <summary>
    /// Builds descriptive domain logs for Local File Server administrative configuration changes.
    /// </summary>
    public static class LocalFileServerLogBuilder
    {
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int localFileServerId, string localFileServerPath)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocalFileServerAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,
                Data = localFileServerPath,
            };
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int localFileServerId, string localFileServerPath)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocalFileServerDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,
                Data = localFileServerPath
            };
        }

        /// <summary>
        /// Only the new notes are stored; the prior text is not part of the entry.
        /// </summary>
        public static WcfEventLog NotesChanged(DateTime? eventTime, int employeeId, int localFileServerId, string notesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocalFileServerNotesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,
                Data = notesIs
            };
        }

        /// <summary>
        /// Like NotesChanged, records only the new path, while in Added and Deleted the path
        /// identifies the server being created or removed.
        /// </summary>
        public static WcfEventLog PathChanged(DateTime? eventTime, int employeeId, int localFileServerId, string localFileServerPathIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocalFileServerPathChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,
                Data = localFileServerPathIs
            };
        }
    }
}
