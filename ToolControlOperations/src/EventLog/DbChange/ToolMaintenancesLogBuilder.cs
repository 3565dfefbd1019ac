/*
 * Builds event-log records for changes to a tool's maintenance counters and dates: cycles, due
 * date, last maintenance date, times issued and uses. Every method fills the same fields (action,
 * timestamp, acting employee, tool, and home location with its parent) and differs only in Action
 * and in how Data is formatted. Counter values arrive as strings and go to
 * FormatDataFieldForChangeWithLabel, while the two date methods pass nullable DateTime values to
 * FormatDataFieldForDateOnlyChangeWithLabel. Records are returned, not stored.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Maintenance entries are keyed to a maintenance type through DataType MaintenanceTypes and
    /// DataIDIs. The type's custom text is used as the label inside Data.
    /// </summary>
    public class ToolMaintenancesLogBuilder
    {
        /// <summary>
        /// Cycles are logged under the ToolMaintenanceIntervalChanged action. The old and new
        /// counts are already strings, so any numeric formatting happens in the caller before this
        /// point.
        /// </summary>
        public static WcfEventLog ToolCyclesChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationHomeParentId,
            int maintenanceTypeId,
            string maintenanceTypeCustomText,
            string cyclesWas,
            string cyclesIs)
        {
            // A null eventTime is replaced by DateTime.UtcNow here, per call, so several entries
            // built in one pass can differ slightly in time unless the caller passes one shared
            // value.
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.ToolMaintenanceIntervalChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, cyclesWas, cyclesIs),
            };
            return log;
        }   

        /// <summary>
        /// Both dates are nullable, so setting a first due date or clearing one can be logged; the
        /// values, null or not, are passed as given to the date-only formatter.
        /// </summary>
        public static WcfEventLog ToolDateDueChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationHomeParentId,
            int maintenanceTypeId,
            string maintenanceTypeCustomText,
            System.DateTime? dateDueWas,
            System.DateTime? dateDueIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.ToolMaintenanceDueDateChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForDateOnlyChangeWithLabel(maintenanceTypeCustomText, dateDueWas, dateDueIs),
            };
            return log;
        }

        /// <summary>
        /// Same layout as ToolDateDueChanged with the ToolLastMaintenanceDateChanged action; the
        /// maintenance type id in DataIDIs ties the date to its maintenance type.
        /// </summary>
        public static WcfEventLog ToolDateLastMaintenanceChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationHomeParentId,
            int maintenanceTypeId,
            string maintenanceTypeCustomText,
            System.DateTime? dateLastMaintenanceChangedWas,
            System.DateTime? dateLastMaintenanceChangedIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.ToolLastMaintenanceDateChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForDateOnlyChangeWithLabel(maintenanceTypeCustomText, dateLastMaintenanceChangedWas, dateLastMaintenanceChangedIs),
            };
            return log;
        }

        /// <summary>
        /// Same layout as ToolCyclesChanged, with ToolTimesIssuedChanged as Action and the issue
        /// counts in Data.
        /// </summary>
        public static WcfEventLog ToolTimesIssuedsChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationHomeParentId,
            int maintenanceTypeId,
            string maintenanceTypeCustomText,
            string timesIssuedWas,
            string timesIssuedIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.ToolTimesIssuedChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, timesIssuedWas, timesIssuedIs),
            };
            return log;
        }   

        /// <summary>
        /// Same layout again, with ToolUsesChanged as Action and the old and new use counts
        /// labelled by the maintenance type's text.
        /// </summary>
        public static WcfEventLog ToolUsesChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationHomeParentId,
            int maintenanceTypeId,
            string maintenanceTypeCustomText,
            string usesWas,
            string usesIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.ToolUsesChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, usesWas, usesIs),
            };
            return log;
        }   
    }
}
