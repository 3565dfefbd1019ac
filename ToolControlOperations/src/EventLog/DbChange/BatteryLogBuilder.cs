using System;

namespace ToolControlOperations.EventLog.DbChange
{
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Provides methods for generating log events related to battery insertion and deletion in a maintenance or asset
    /// tracking context.
    /// </summary>
    /// <remarks>Use this class to create standardized log entries for battery additions and removals, which can
    /// be used for auditing, tracking, or reporting purposes. The log events include information about the action
    /// performed, the responsible employee, the affected battery, and related location data.</remarks>
    public class BatteryLogBuilder
    {
        /// <summary>
        /// Creates a log entry indicating that a battery with the specified serial number has been inserted into the
        /// inventory for a given location.
        /// </summary>
        /// <remarks>This method is typically used to generate audit records for battery insertions. The log
        /// entry includes details about the event timing, the employee responsible, and the location and parent location
        /// involved.</remarks>
        /// <param name="eventTime">The date and time at which the battery insertion occurred. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The identifier of the employee who performed the insertion. Can be null.</param>
        /// <param name="serialnumber">The serial number of the battery that was inserted.</param>
        /// <param name="locationId">The identifier of the specific location within the parent location where the battery was inserted.</param>
        /// <param name="parentLocationId">The identifier of the parent location containing the specified location.</param>
        /// <returns>A WcfEventLog instance representing the battery insertion event, including details about the action, time,
        /// employee, serial number, and locations.</returns>
        public static WcfEventLog Added(DateTime? eventTime, int? employeeId, string serialnumber, int locationId, int parentLocationId)
        {
            // employeeId is nullable here, unlike Deleted, so an insertion can be logged with no
            // responsible employee, for example when no person is recorded for it. Location goes
            // in LocationSourceID with its container in ParentSourceID, whereas UDF entries put
            // the root in ParentSourceID and leave LocationSourceID unset. No DataType is set, so
            // Action alone marks this as a battery entry.
            return new WcfEventLog
            {
                Action = LogActions.BatteryInserted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                Data = serialnumber,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        /// <summary>
        /// Creates a log event that records the deletion of a battery from the system.
        /// </summary>
        /// <remarks>This method is typically used to generate audit or tracking logs for battery management
        /// operations. The resulting log can be used for compliance or reporting purposes.</remarks>
        /// <param name="eventTime">The date and time at which the battery was deleted. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The unique identifier of the employee performing the deletion.</param>
        /// <param name="serialnumber">The serial number of the battery that is being deleted.</param>
        /// <param name="locationId">The identifier of the specific asset or logical location where the battery was located.</param>
        /// <param name="parentLocationId">The identifier of the parent asset or logical location that contains the specified location.</param>
        /// <returns>A log event object containing details about the battery deletion operation, including timestamp, employee
        /// identifier, and affected location information.</returns>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, string serialnumber, int locationId, int parentLocationId)
        {
            // Matches Added apart from Action and the non-nullable employeeId, so a removal always
            // names an employee. Data carries the serial number, which is what pairs an insertion
            // with its later removal at the same LocationSourceID.
            return new WcfEventLog
            {
                Action = LogActions.BatteryDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                Data = serialnumber,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }
    }
}
