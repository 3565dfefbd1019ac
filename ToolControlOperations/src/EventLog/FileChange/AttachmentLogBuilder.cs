/*
 * Builds one event log record for an attachment change. isDeleting chooses DataDeleted over
 * DataChanged, a missing event time becomes the current UTC time, and the file name becomes the
 * data text. No parent source is set, and the optional sourceId fills the location source instead.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.FileChange
{
    public static class AttachmentLogBuilder
    {
        public static WcfEventLog CreateAttachmentLog(bool isDeleting, int requesterId, int? toolId, int? affectedEmployeeId, int? groupId, EventLogDataTypes dataTypes, int? dataIdIs, string filename, int? sourceId = null, DateTime? eventTime = null)
        {
            return new WcfEventLog
            {
                Action = (isDeleting) ? LogActions.DataDeleted : LogActions.DataChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = requesterId,
                LocationSourceID = sourceId,
                ToolId = toolId,
                AffectedEmployeeId = affectedEmployeeId,
                GroupID = groupId,
                DataType = dataTypes,
                DataIDIs = dataIdIs,
                Data = filename
            };
        }
    }
}
