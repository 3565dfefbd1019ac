/*
 * Records an employee being added to or removed from a location's contacts. Both static factories
 * fill identical fields and differ only in the LogActions code: the location and its parent as
 * source, the employeeId argument, and the affected employee with their home location in
 * ParentAffEmpID. A null eventTime becomes the current UTC time.
 */
namespace ToolControlOperations.EventLog.DbChange
{
    using System;
    using global::ToolControlSystem.Enums;
    using global::ToolControlSystem.Wcf;
    /// <summary>
    /// Declared non-static, unlike its sibling builders, but it holds no state and its factories
    /// are called through the type.
    /// </summary>
    public class LocationContactLogBuilder
    {
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId, int locationId, int parentLocationId)
        {

            return new WcfEventLog
            {
                Action = LogActions.LocationContactAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId
            };
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId, int locationId, int parentLocationId)
        {

            return new WcfEventLog
            {
                Action = LogActions.LocationContactDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId
            };
        }
    }
}
