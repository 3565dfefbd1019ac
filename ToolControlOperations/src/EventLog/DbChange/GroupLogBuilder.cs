using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Audit entries for changes to an employee group's own record, found through the group and
    /// its home location (GroupID and ParentGroupID); employeeId is the one who made the change.
    /// </summary>
    public static class GroupLogBuilder
    {
        private static WcfEventLog Build(LogActions action, DateTime? eventTime, int employeeId, int groupId, int groupHomeLocationId, string data = null)
        {
            return new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                GroupID = groupId,
                ParentGroupID = groupHomeLocationId,
                Data = data
            };
        }

        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int groupId, int homeLocationId)
        {
            return Build(LogActions.GroupAdded, eventTime, employeeId, groupId, homeLocationId);
        }

        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int groupId, int homeLocationId)
        {
            return Build(LogActions.GroupDeactivated, eventTime, employeeId, groupId, homeLocationId);
        }

        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int groupId, int homeLocationId)
        {
            return Build(LogActions.GroupReactivated, eventTime, employeeId, groupId, homeLocationId);
        }

        /// <summary>
        /// The location passed is the one added, so the entry is filed under it.
        /// </summary>
        public static WcfEventLog HomeLocationAdded(DateTime? eventTime, int employeeId, int groupId, int homeLocationId)
        {
            return Build(LogActions.GroupHomeLocationAdded, eventTime, employeeId, groupId, homeLocationId);
        }

        /// <summary>
        /// The location passed is the one left, so the entry is filed under it.
        /// </summary>
        public static WcfEventLog HomeLocationRemoved(DateTime? eventTime, int employeeId, int groupId, int homeLocationId)
        {
            return Build(LogActions.GroupHomeLocationRemoved, eventTime, employeeId, groupId, homeLocationId);
        }

        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int groupId, int homeLocationId, string nameWas, string nameIs)
        {
            return Build(LogActions.GroupNameChanged, eventTime, employeeId, groupId, homeLocationId, EventLog.FormatDataFieldForChange(nameWas, nameIs));
        }
    }
}
