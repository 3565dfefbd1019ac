/*
 * Records the creation and deactivation of a location generic as WcfEventLog entries. Both
 * factories use EventLog.ROOT_LOCATION_ID as the source parent, identify the generic through
 * DataType LocationGenerics and DataIDIs, and store typeName in Data, so they differ only in the
 * action code. A null eventTime becomes the current UTC time.
 */
namespace ToolControlOperations.EventLog.DbChange
{
    using System;
    using global::ToolControlSystem.Enums;
    using global::ToolControlSystem.Wcf;

    /// <summary>
    /// Builds descriptive domain logs for Location Generic (creation + deactivation).
    /// </summary>
    public static class LocationGenericLogBuilder
    {
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationGenericId, string typeName)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationGenericAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.LocationGenerics,
                DataIDIs = locationGenericId,
                Data = typeName
            };
        }

        /// <summary>
        /// Deactivation carries the same payload as Added, so the type name is still in the log
        /// entry after the generic is deactivated.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int locationGenericId, string typeName)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationGenericDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.LocationGenerics,
                DataIDIs = locationGenericId,
                Data = typeName
            };
        }
    }
}
