/*
 * Builds WcfEventLog records for an audit: its start, completion, failure text, a second user's
 * scan, and confirm or decline results per tool and per drawer. Everything except the two tool
 * results goes through CreateEventLogDevice. The tool results are assembled field by field from
 * the EventLogInfo and stamped with DateTime.UtcNow at the moment of the call, so they take no
 * event time. Every confirm or decline record carries the audit type twice: its Id in DataIDIs
 * under the AuditType data type, and a readable label in Data.
 */
namespace ToolControlOperations.EventLog.Events.Device
{
    using System;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public static class AuditLogBuilder
    {
        public static WcfEventLog Started(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.AuditStarted, eventTime);
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.AuditCompleted, eventTime);
        }

        public static WcfEventLog Failed(EventLogInfo deviceInfo, string problemText, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.AuditFailed, eventTime, data: problemText);
        }

		/// <summary>
		/// The second scanning user is recorded as AffectedEmployeeId, leaving EmployeeId to the
		/// helper.
		/// </summary>
		public static WcfEventLog SecondUser(EventLogInfo deviceInfo, int secondUserId, DateTime? eventTime = null)
		{
			var logEvent = deviceInfo.CreateEventLogDevice(LogActions.AuditSecondUserScan, eventTime);
			logEvent.AffectedEmployeeId = secondUserId;
			return logEvent;
		}

		/// <summary>
		/// Session, device location and current employee come from info, and the employee the tool
		/// is issued to goes in AffectedEmployeeId. For example, an audit type with Id 4 and
		/// display name Weekly gives DataIDIs 4 and Data equal to the localized AuditType label
		/// followed by ": Weekly".
		/// </summary>
		public static WcfEventLog ToolConfirmed(EventLogInfo info,
            int toolId,
            int locationSourceId,
            int parentSourceId,
            int? issuedToEmployeeId,
            int? locationDestId,
            int? parentDestId,
            int? locationGenericId,
            string workOrder,
            int? drawer,
            WcfAuditType audit)
        {
            return new WcfEventLog
                {
                    Action = LogActions.ToolWasConfirmed,
                    EventTime = DateTime.UtcNow,
                    SessionID = info.SessionID,
                    ToolId = toolId,
                    DeviceID = info.DeviceLocationId,
                    EmployeeId = info.CurrentEmployeeId,
                    LocationSourceID = locationSourceId,
                    ParentSourceID = parentSourceId,
                    AffectedEmployeeId = issuedToEmployeeId,
                    LocationDestID = locationDestId,
                    ParentDestID = parentDestId,
                    LocationGenericID = locationGenericId,
                    WorkOrder = workOrder,
                    Drawer = drawer,
                    DataIDIs = audit.Id,
                    DataType = EventLogDataTypes.AuditType,
                    Data = GUIStrings.AuditType + ": " + audit.DisplayName,
                };
        }

        /// <summary>
        /// Identical to ToolConfirmed except for the ToolWasDeclined action, so any field change
        /// must be made in both methods.
        /// </summary>
        public static WcfEventLog ToolDeclined(EventLogInfo info,
            int toolId,
            int locationSourceId,
            int parentSourceId,
            int? issuedToEmployeeId,
            int? locationDestId,
            int? parentDestId,
            int? locationGenericId,
            string workOrder,
            int? drawer,
            WcfAuditType audit)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolWasDeclined,
                EventTime = DateTime.UtcNow,
                SessionID = info.SessionID,
                ToolId = toolId,
                DeviceID = info.DeviceLocationId,
                EmployeeId = info.CurrentEmployeeId,
                LocationSourceID = locationSourceId,
                ParentSourceID = parentSourceId,
                AffectedEmployeeId = issuedToEmployeeId,
                LocationDestID = locationDestId,
                ParentDestID = parentDestId,
                LocationGenericID = locationGenericId,
                WorkOrder = workOrder,
                Drawer = drawer,
                DataIDIs = audit.Id,
                DataType = EventLogDataTypes.AuditType,
                Data = GUIStrings.AuditType + ": " + audit.DisplayName,
            };
        }

		/// <summary>
		/// Drawer may be null. The audit type is written onto the helper's record the same way as
		/// in the tool results.
		/// </summary>
		public static WcfEventLog DrawerConfirmed(EventLogInfo deviceInfo, int? drawer, WcfAuditType audit, DateTime? eventTime = null)
		{
			var ev = deviceInfo.CreateEventLogDevice(LogActions.AuditDrawerConfirmed, eventTime);
			ev.Drawer = drawer;
            ev.DataIDIs = audit.Id;
            ev.DataType = EventLogDataTypes.AuditType;
            ev.Data = GUIStrings.AuditType + ": " + audit.DisplayName;
			return ev;
		}

		/// <summary>
		/// Mirrors DrawerConfirmed, using the AuditDrawerDeclined action.
		/// </summary>
		public static WcfEventLog DrawerDeclined(EventLogInfo deviceInfo, int? drawer, WcfAuditType audit, DateTime? eventTime = null)
		{
			var ev = deviceInfo.CreateEventLogDevice(LogActions.AuditDrawerDeclined, eventTime);
			ev.Drawer = drawer;
            ev.DataIDIs = audit.Id;
            ev.DataType = EventLogDataTypes.AuditType;
            ev.Data = GUIStrings.AuditType + ": " + audit.DisplayName;
            return ev;
		}
	}
}
