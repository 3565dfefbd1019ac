/*
 * Builds the event-log records written when a group is added to or removed from an employee. Each
 * call returns a new WcfEventLog and keeps no state, so the two methods can be called in any
 * order. EmployeeId records the employee who made the change, and AffectedEmployeeId records the
 * employee whose groups changed. A null event time is replaced with the current UTC time.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class Employee_GroupLogBuilder
    {
        /// <summary>
        /// The affected employee goes in AffectedEmployeeId and their home location in
        /// ParentAffEmpID.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int groupId, int affectedEmployeeHomeLocationId, int groupHomeLocationId)
        {
            // The group's home location goes into ParentGroupID, alongside the affected employee's
            // home location in ParentAffEmpID.
            return new WcfEventLog
            {
                Action = LogActions.GroupAddedToEmployee,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                GroupID = groupId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
                ParentGroupID = groupHomeLocationId,
            };
        }
        /// <summary>
        /// Same fields as Added under the GroupDeletedFromEmployee action, but groupId comes before
        /// affectedEmployeeId in the parameter list, so positional callers must not copy an Added
        /// call's argument order.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int groupId, int affectedEmployeeId, int affectedEmployeeHomeLocationId, int groupHomeLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.GroupDeletedFromEmployee,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                GroupID = groupId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
                ParentGroupID = groupHomeLocationId,
            };
        }
    }
}
