using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Records adding and removing employee groups. Both location IDs are stored so that each
    /// record can be tied to the home location of the employee and of the group.
    /// </summary>
    public class Employee_GroupLogBuilder
    {
        /// <summary>
        /// affectedEmployeeId is not copied into the record; only the affected employee's home
        /// location, in ParentAffEmpID, identifies their side of the change.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int groupId, int affectedEmployeeHomeLocationId, int groupHomeLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.GroupAddedToEmployee,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                GroupID = groupId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
                ParentGroupID = groupHomeLocationId,
            };
        }
        /// <summary>
        /// locationId is accepted but not stored on the record.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int groupId, int locationId, int affectedEmployeeHomeLocationId, int groupHomeLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.GroupDeletedFromEmployee,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                GroupID = groupId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
                ParentGroupID = groupHomeLocationId,
            };
        }
    }
}
