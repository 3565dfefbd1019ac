/*
 * Builds event-log records for certification master data. Each public method fills a new
 * WcfEventLog with the action, a timestamp, the acting employee and the certification id under
 * DataType MasterTools_Certifications, then returns it to the caller without storing it.
 * Certifications carry no location, so the parent is pinned to EventLog.ROOT_LOCATION_ID and no
 * ToolId or LocationSourceID is set. The language string is passed as the label for the name text
 * in Data.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public static class CertificationLogBuilder
    {
        public static WcfEventLog Added(
            System.DateTime? eventTime,
            int employeeId,
            int certificationId,
            string language,
            string certificationName)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.CertificationAdded,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools_Certifications,
                DataIDIs = certificationId,
                Data = EventLog.FormatDataFieldForNameWithLabel(language, certificationName),
            };
            return log;
        }

        /// <summary>
        /// Identical to Added apart from Action, so a deletion entry keeps the name the
        /// certification had when it was removed.
        /// </summary>
        public static WcfEventLog Deleted(
            System.DateTime? eventTime,
            int employeeId,
            int certificationId,
            string language,
            string certificationName)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.CertificationDeleted,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools_Certifications,
                DataIDIs = certificationId,
                Data = EventLog.FormatDataFieldForNameWithLabel(language, certificationName),
            };
            return log;
        }

        public static WcfEventLog NameChanged(
            System.DateTime? eventTime,
            int employeeId,
            int certificationId,
            string language,
            string certificationNameWas,
            string certificationNameIs)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.CertificationRenamed,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools_Certifications,
                DataIDIs = certificationId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(language, certificationNameWas, certificationNameIs),
            };
            return log;
        }   
    }
}
