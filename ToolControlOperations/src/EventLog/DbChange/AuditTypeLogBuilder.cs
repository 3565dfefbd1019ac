/*
 * Builds event-log records for database changes to audit types, one static factory per kind of
 * change. Every factory fills the same frame: the change's LogActions value, the given time (or
 * the current UTC time when none is passed), the acting employee, the root location as parent
 * source, the AuditType data type, and the audit type's id in DataIDIs. The factories differ only
 * in how they build the Data text. Additions and deletions use the plain name, custom text uses a
 * labelled value, and field changes use a labelled was/is pair from
 * EventLog.FormatDataFieldForChangeWithLabel. No state is shared, so the factories can be called
 * in any order.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Audit types are not tied to a device, so these factories take no EventLogInfo and fix
    /// ParentSourceID to the root location.
    /// </summary>
    public static class AuditTypeLogBuilder
    {
        /// <summary>
        /// Data holds only the name, so the entry records which audit type was created but none of
        /// its settings.
        /// </summary>
        public static WcfEventLog Added(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name
            };

        /// <summary>
        /// The entry carries the name the audit type had when deleted, with DataIDIs holding the
        /// same id key the other factories here use.
        /// </summary>
        public static WcfEventLog Deleted(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name
            };

        /// <summary>
        /// Only the new text is recorded, not the old one. The label joins name and language, so
        /// name "Daily" with language "en" gives "Daily(en)", which goes with messageIs to
        /// FormatDataFieldForNameWithLabel.
        /// </summary>
        public static WcfEventLog CustomTextChanged(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name,
            string language,
            string messageIs) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeCustomTextChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForNameWithLabel($"{name}({language})", messageIs)
            };

        /// <summary>
        /// name is the label passed ahead of the pair, separate from nameWas and nameIs, so the
        /// caller chooses which name identifies the entry.
        /// </summary>
        public static WcfEventLog NameChanged(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name,
            string nameWas,
            string nameIs) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, nameWas, nameIs)
            };

        /// <summary>
        /// toolTypeWas may be null when there is no earlier tool type; the null-conditional
        /// ToString then passes null as the old value, while toolTypeIs is passed as its ToString
        /// text.
        /// </summary>
        public static WcfEventLog ToolTypeChanged(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name,
            AuditToolTypes? toolTypeWas,
            AuditToolTypes toolTypeIs) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeToolTypeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, toolTypeWas?.ToString(), toolTypeIs.ToString())
            };

        /// <summary>
        /// Same pattern as ToolTypeChanged, for the confirmation type: a null earlier value is
        /// passed on as null.
        /// </summary>
        public static WcfEventLog ConfirmationTypeChanged(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name,
            AuditConfirmationTypes? confirmationTypeWas,
            AuditConfirmationTypes confirmationTypeIs) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeConfirmationTypeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, confirmationTypeWas?.ToString(), confirmationTypeIs.ToString())
            };

        /// <summary>
        /// Only the new flag is taken, and the old value is derived as its negation, so dualAudit =
        /// true is logged as a change from "False" to "True". Call it only when the flag really
        /// flipped, or the entry shows a change that did not happen.
        /// </summary>
        public static WcfEventLog DualAuditChanged(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name,
            bool dualAudit) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeDualAuditChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, (!dualAudit).ToString(), dualAudit.ToString())
            };

        /// <summary>
        /// Derives the old value the same way as DualAuditChanged: assumeConfirm = false is logged
        /// as "True" changing to "False".
        /// </summary>
        public static WcfEventLog AssumeConfirmChanged(
            DateTime? eventTime,
            int employeeId,
            int id,
            string name,
            bool assumeConfirm) =>
            new WcfEventLog
            {
                Action = LogActions.DbChangeAuditTypeAssumeConfirmChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, (!assumeConfirm).ToString(), assumeConfirm.ToString())
            };
    }
}
