/*
 * Builds WcfEventLog audit entries for email and text notification subscriptions being added or
 * deleted. Unlike the master tool builders, these entries are filed under the caller's location:
 * ParentSourceID and LocationSourceID come from the location arguments. The destination employee
 * and its parent go to AffectedEmployeeId and ParentAffEmpID, and the destination group goes to
 * GroupID. No DataType or DataIDIs is set, and Data holds the notification type name. The four
 * methods differ only in Action.
 */
using System;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class NotificationLogBuilder
    {
        /// <summary>
        /// The destination arguments are nullable, so an entry may name an employee, a group or
        /// neither. The values are copied without checks, and employeeId is stored as given with no
        /// mapping of -1.
        /// </summary>
        public static WcfEventLog EmailAdded(DateTime? eventTime, int employeeId, 
            int? parentLocationSourceId, int locationSourceId, int? parentEmployeeDestId, int? employeeDestId, int? groupDestId,
            int? groupParentId, string notificationTypeName)
        {
            return new WcfEventLog
            {
                Action = LogActions.NotificationEmailAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };
        }
        /// <summary>
        /// Deletion counterpart of EmailAdded, with the same argument-to-field mapping. Pass the
        /// same location and destination values so the two entries line up.
        /// </summary>
        public static WcfEventLog EmailDeleted(DateTime? eventTime, int employeeId, 
            int? parentLocationSourceId, int locationSourceId, int? parentEmployeeDestId, int? employeeDestId, int? groupDestId,
            int? groupParentId, string notificationTypeName)
        {
            return new WcfEventLog
            {
                Action = LogActions.NotificationEmailDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };
        }
        /// <summary>
        /// Text-message version of EmailAdded; only the Action changes.
        /// </summary>
        public static WcfEventLog TextAdded(DateTime? eventTime, int employeeId, 
            int? parentLocationSourceId, int locationSourceId, int? parentEmployeeDestId, int? employeeDestId, int? groupDestId,
            int? groupParentId, string notificationTypeName)
        {
            return new WcfEventLog
            {
                Action = LogActions.NotificationTextAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };
        }
        /// <summary>
        /// Text-message deletion, with the same mapping as the other three builders.
        /// </summary>
        public static WcfEventLog TextDeleted(DateTime? eventTime, int employeeId, 
            int? parentLocationSourceId, int locationSourceId, int? parentEmployeeDestId, int? employeeDestId, int? groupDestId,
            int? groupParentId, string notificationTypeName)
        {
            return new WcfEventLog
            {
                Action = LogActions.NotificationTextDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };
        }
    }
}
