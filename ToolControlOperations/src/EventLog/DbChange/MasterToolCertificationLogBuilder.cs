/*
 * Builds the two WcfEventLog audit entries for a certification being added to or removed from a
 * master tool. They are filed like the other master tool entries: under the root location, with
 * DataType MasterTools and the tool id in DataIDIs.
 */
using System;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Data holds only the certificate name, so added and deleted entries for the same certificate
    /// differ only in Action and time.
    /// </summary>
    public class MasterToolCertificationLogBuilder
    {
        /// <summary>
        /// employeeId is stored as given, and a null eventTime becomes DateTime.UtcNow.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int masterToolId, string toolcertificateName)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolCertificationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = toolcertificateName
            };
        }

        /// <summary>
        /// Mirror of Added, with the Deleted action.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int masterToolId, string toolcertificateName)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolCertificationDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = toolcertificateName
            };
        }
    }
}
