/*
 * Builds WcfEventLog entries for changes to scheduled reports, with one static factory per kind of
 * change and no state shared between calls. Every factory fills the same core fields: the action,
 * an event time that falls back to the current UTC time when none is given, the location and
 * parent location, the acting employee, the destination employee and group, DataType
 * ScheduledReports, and DataIDIs set to the scheduled report id. The factories differ only in
 * Action and in how Data is built. Data is either the plain description or old and new values
 * passed through one of EventLog's formatting helpers. Nothing here stores or sends the entry, so
 * callers must pass the returned object on themselves.
 */
using System;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Static factories for scheduled report entries. These carry the real location and parent
    /// location instead of the root. The destination employee goes in AffectedEmployeeId and the
    /// destination group in GroupID, and either may be null.
    /// </summary>
    public static class ScheduledReportLogBuilder
    {
        /// <summary>
        /// This entry sets DataType and DataIDIs, so scheduledReportId is stored with the
        /// description and the location fields.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription)
        {
            // A null eventTime becomes DateTime.UtcNow read at construction, and a supplied value
            // is kept exactly as given. The nullable destination ids are copied unchanged, so an
            // entry may have an employee, a group, both or neither.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportAdd,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// This mirrors Added apart from the action. The deleted report's id still goes in
        /// DataIDIs, and DataIDWas is never set anywhere in this class.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription)
        {
            // No old or new pair is recorded for a deletion, so Data holds only the description
            // the caller passes in.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportDelete,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        #region Changes

        /// <summary>
        /// Data is labelled with the report description and pairs the old and new attachment type
        /// strings.
        /// </summary>
        public static WcfEventLog AttachmentTypeChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription, string attachmentTypeWas, string attachmentTypeIs)
        {
            // The description is passed first, as the label, then the old value, then the new one.
            // Swapping the last two arguments would record the change in reverse.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportAttachmentType,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(scheduledReportDescription, attachmentTypeWas, attachmentTypeIs)
            };
        }

        /// <summary>
        /// The times arrive as ready-made strings, and this method does no day or time conversion
        /// of its own. Whatever text the caller supplies is what the entry shows, so callers should
        /// format old and new values the same way.
        /// </summary>
        public static WcfEventLog TimeChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription, string timeWas, string timeIs)
        {
            // Apart from Action, this entry is laid out exactly like AttachmentTypeChanged and
            // LanguageChanged.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportTime,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(scheduledReportDescription, timeWas, timeIs)
            };
        }

        /// <summary>
        /// The old and new descriptions are passed to the name-with-label formatter, with
        /// descriptionWas in the label position. Data therefore carries no report label of its own.
        /// </summary>
        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string descriptionWas, string descriptionIs)
        {
            // There is no separate description parameter here. All the fields except Data and
            // Action are filled in the same way as in the other factories, so the report is still
            // found through DataIDIs.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportDescription,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForNameWithLabel(descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// The old and new location ids arrive as strings and are formatted like
        /// DescriptionChanged. LocationSourceID and ParentSourceID hold the locationId and
        /// parentLocId passed in.
        /// </summary>
        public static WcfEventLog LocationIdChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string locationIdWas, string locationIdIs)
        {
            // The locationId argument is written to LocationSourceID as given, and nothing checks
            // it against locationIdWas or locationIdIs. Which location the entry is filed under is
            // up to the caller.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportSystem,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForNameWithLabel(locationIdWas, locationIdIs)
            };
        }

        /// <summary>
        /// The parameter order is group then employee, the reverse of the other methods here, so
        /// callers must not swap them. The added destination is recorded in AffectedEmployeeId and
        /// GroupID.
        /// </summary>
        public static WcfEventLog DestAdded(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destGroupIdIs, int? destEmployeeIdIs, int scheduledReportId, string scheduledReportDescription)
        {
            // Both destination parameters are int?, so passing them in swapped positional order
            // still compiles and silently files the group as an employee. Named arguments at call
            // sites avoid this.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportDestAdded,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeIdIs,
                GroupID = destGroupIdIs,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// The removed destination is recorded in the same fields that DestAdded uses, again with
        /// the group before the employee in the parameter order.
        /// </summary>
        public static WcfEventLog DestRemoved(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destGroupIdWas, int? destEmployeeIdWas, int scheduledReportId, string scheduledReportDescription)
        {
            // The removed destination uses the same AffectedEmployeeId and GroupID fields as an
            // added one, so only Action tells a removal from an addition. Null in either id means
            // that kind of destination was not involved.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportDestRemoved,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeIdWas,
                GroupID = destGroupIdWas,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// This has the same layout and parameter order as TimeChanged, with the description as
        /// label and the old then the new language text.
        /// </summary>
        public static WcfEventLog LanguageChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription, string languageWas, string languageIs)
        {
            // Language values are recorded only as strings and never mapped to an id, so DataIDIs
            // keeps pointing at the scheduled report.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportLanguage,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(scheduledReportDescription, languageWas, languageIs)
            };
        }

        /// <summary>
        /// This is logged under the ScheduledReportChangedFormat action. The old and new reports
        /// are recorded as display strings rather than ids.
        /// </summary>
        public static WcfEventLog ReportChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId, int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription, string reportWas, string reportIs)
        {
            // Like the other change entries, DataIDIs keeps the scheduled report id, while the old
            // and new report strings appear only inside the formatted Data text. To find entries
            // by report, search Data instead of the id fields.
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ScheduledReportChangedFormat,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(scheduledReportDescription, reportWas, reportIs)
            };
        }
        #endregion

    }
}
