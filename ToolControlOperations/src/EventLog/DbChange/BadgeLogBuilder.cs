using System;

namespace ToolControlOperations.EventLog.DbChange
{
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Provides methods to create WcfEventLog instances representing badge insert and delete operations for an
    /// employee.
    /// </summary>
    /// <remarks>BadgeLogBuilder simplifies the construction of event logs for badge operations by supplying
    /// consistent log formatting and metadata. Use the provided static methods to generate log entries for badge
    /// changes, which can then be used for auditing or logging purposes. All timestamps are in UTC unless otherwise
    /// specified.</remarks>
    public class BadgeLogBuilder
    {
        /// <summary>
        /// Creates a log entry indicating that a new badge has been added for the specified employee.
        /// </summary>
        /// <remarks>This method returns a log entry of type BadgeAdded, which can be used for auditing and
        /// tracking badge insertion events. The date and time recorded is in UTC.</remarks>
        /// <param name="eventTime">The date and time at which the badge was added. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The identifier of the employee who added the badge.</param>
        /// <param name="affectedEmployeeId">The identifier of the employee whose badge was modified.</param>
        /// <param name="affectedEmployeeHomeID">The identifier of the employee home for the affected employee.</param>
        /// <param name="badge">The badge number or identifier that was inserted.</param>
        /// <returns>A WcfEventLog instance representing the badge insertion event for the specified employee and badge number.</returns>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeID, string badge)
        {
            // Badge entries set AffectedEmployeeId and ParentAffEmpID instead of DataType,
            // DataIDIs or ParentSourceID, so they are found by the affected employee rather than
            // by location. employeeId is the actor and affectedEmployeeId the badge holder;
            // swapping them attributes the change to the wrong person. Data is the raw badge
            // string, passed through unchanged even when null or empty.
            return new WcfEventLog
            {
                Action = LogActions.BadgeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge
            };
        }

        /// <summary>
        /// Creates a log entry indicating that an employee's badge has been deleted.
        /// </summary>
        /// <remarks>This method is typically used to generate audit trail entries for badge management
        /// events. The resulting log can be used for security monitoring and compliance purposes.</remarks>
        /// <param name="eventTime">The date and time the badge was deleted. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The unique identifier of the employee who deleted the badge.</param>
        /// <param name="affectedEmployeeId">The unique identifier of the employee whose badge was modified.</param>
        /// <param name="affectedEmployeeHomeID">The unique identifier of the employee home for the affected employee.</param>
        /// <param name="badge">The badge identifier that was deleted.</param>
        /// <returns>A log entry of type BadgeDeleted containing details about the badge deletion event.</returns>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeID, string badge)
        {
            // Same shape as Added, differing only in Action, so an add and later delete of one
            // badge line up on AffectedEmployeeId and Data.
            return new WcfEventLog
            {
                Action = LogActions.BadgeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge
            };
        }

        /// <summary>
        /// Creates a log entry indicating that a temporary badge has been added for an employee.
        /// </summary>
        /// <param name="eventTime">Optional time when the log entry is generated. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The identifier of the employee who adds the badge.</param>
        /// <param name="affectedEmployeeId">The identifier of the employee whose badge is being modified.</param>
        /// <param name="affectedEmployeeHomeID">The identifier of the employee home for the affected employee.</param>
        /// <param name="badge">The badge number being added.</param>
        /// <param name="expirationTime">The expiration date and time for the temporary badge.</param>
        /// <returns>A log entry containing details about the addition of a temporary badge, including the badge number and its
        /// expiration.</returns>
        public static WcfEventLog TemporaryAdded(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeID, string badge, DateTime expirationTime)
        {
            // Data joins the badge and its expiry into one string, for example badge "1234"
            // expiring 2 March at 14:05 gives "1234 (3/2/2024 2:05 PM (UTC))" under en-US. The "g"
            // format follows the current thread culture, so the same expiry renders differently on
            // servers with other cultures. The "(UTC)" label is fixed text and is not checked
            // against expirationTime.Kind, so a local expiry is labelled UTC as well. The badge
            // text comes first, so any parser must split on the last " (" rather than the first if
            // badge numbers can contain parentheses.
            return new WcfEventLog
            {
                Action = LogActions.TemporaryBadgeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge + " (" + expirationTime.ToString("g") + " (UTC))",
            };
        }

        /// <summary>
        /// Creates a log entry indicating that a temporary badge has been deleted for the specified employee.
        /// </summary>
        /// <remarks>The resulting log can be used for auditing and compliance purposes.</remarks>
        /// <param name="eventTime">The date and time the badge was deleted. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The unique identifier of the employee who deleted the temporary badge.</param>
        /// <param name="affectedEmployeeId">The unique identifier of the employee whose badge is being modified.</param>
        /// <param name="affectedEmployeeHomeID">The unique identifier of the employee home for the affected employee.</param>
        /// <param name="badge">The badge identifier associated with the deleted temporary badge.</param>
        /// <returns>A log entry object containing details about the temporary badge deletion event.</returns>
        public static WcfEventLog TemporaryDeleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeID, string badge)
        {
            // Only the badge string is recorded, without the expiry shown on TemporaryAdded, so a
            // delete entry does not repeat when the badge would have run out.
            return new WcfEventLog
            {
                Action = LogActions.TemporaryBadgeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge
            };
        }

        /// <summary>
        /// Creates a log entry that records a change to the expiration time of a temporary badge for an employee.
        /// </summary>
        /// <remarks>This method is typically used to generate audit logs for security or access control
        /// systems. The resulting log provides a record of when and by whom the change was made, as well as the old and
        /// new expiration times for the badge.</remarks>
        /// <param name="eventTime">The date and time at which the change is recorded. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The unique identifier of the employee performing the change.</param>
        /// <param name="affectedEmployeeId">The unique identifier of the employee whose badge is being modified.</param>
        /// <param name="affectedEmployeeHomeID">The unique identifier of the employee home for the affected employee.</param>
        /// <param name="endWas">The previous expiration time for the temporary badge. This represents the end time before the change.</param>
        /// <param name="endIs">The new expiration time for the temporary badge. This represents the end time after the change.</param>
        /// <returns>A log entry containing details about the temporary badge access time change.</returns>
        public static WcfEventLog TemporaryAccessTimeChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeID, DateTime endWas, DateTime endIs)
        {
            // Neither the badge nor the change itself is recorded here: Data holds only the old
            // and new end times, so several temporary badges for one employee cannot be told apart
            // from this entry. Both times use the culture-dependent "g" format without the UTC
            // label that TemporaryAdded appends, and "g" drops seconds, so an end time moved by
            // less than a minute logs identical old and new values.
            return new WcfEventLog
            {
                Action = LogActions.TemporaryBadgeAccessTime,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = EventLog.FormatDataFieldForChange(
                    endWas.ToString("g"),
                    endIs.ToString("g")
                ),
            };
        }

    }
}
