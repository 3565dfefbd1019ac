/*
 * Builds event-log records for access changes made to another employee's account: access added,
 * access deleted, or password changed. All three methods put the acting employee in EmployeeId,
 * the employee acted on in AffectedEmployeeId, and that employee's home location in
 * ParentAffEmpID. They differ only in the action; no location, DataType or Data is set.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class EmployeeAccessLogBuilder
    {
        #region Added

        /// <summary>
        /// Nothing prevents employeeId and affectedEmployeeId from being equal, so a self-change is
        /// logged the same way.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.EmployeeAccessAdded,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       AffectedEmployeeId = affectedEmployeeId,
                       ParentAffEmpID = affectedEmployeeHomeLocationId
                   };
        }

        #endregion

        #region Deleted

        /// <summary>
        /// The deletion entry has the same fields as Added, so only the action
        /// EmployeeAccessDeleted tells them apart.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.EmployeeAccessDeleted,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       AffectedEmployeeId = affectedEmployeeId,
                       ParentAffEmpID = affectedEmployeeHomeLocationId
                   };
        }

        #endregion

        #region PasswordChanged

        /// <summary>
        /// The record holds no password data, only who changed whose password and when.
        /// </summary>
        public static WcfEventLog PasswordChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.EmployeePasswordChanged,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       AffectedEmployeeId = affectedEmployeeId,
                       ParentAffEmpID = affectedEmployeeHomeLocationId
                   };
        }

        #endregion
    }
}
