/*
 * Builds event-log records for a certification being added to or removed from an employee. Each
 * record pairs the acting and affected employees with the certification's id and name.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class EmployeeCertificationLogBuilder
    {
        /// <summary>
        /// The certification id goes in DataIDIs under DataType Certifications, and its name goes
        /// in Data. DataIDWas stays unset.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId, int certificationId, string certificationName)
        {
            return new WcfEventLog
            {
                Action = LogActions.EmployeeCertificationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = certificationName
            };
        }

        /// <summary>
        /// Deletion also puts the removed certification's id in DataIDIs rather than DataIDWas, so
        /// added and deleted entries differ only in their action.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId, int certificationId, string certificationName)
        {
            return new WcfEventLog
            {
                Action = LogActions.EmployeeCertificationDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = certificationName
            };
        }
    }
}
