/*
 * Builds the event-log records for adding, deleting and renaming a maintenance type. The language
 * is passed as the first argument to the EventLog formatting helpers, so each stored text is tied
 * to one language.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Maintenance type records are filed under the root location and keyed by ID in DataIDIs under
    /// MaintenanceTypes.
    /// </summary>
    public static class MaintenanceTypeLogBuilder
    {

        /// <summary>
        /// Data is built from the language and the maintenance name, with the language passed as
        /// the first argument to FormatDataFieldForNameWithLabel.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int maintenanceTypeId, string language, string maintenanceName)
        {
            return new WcfEventLog
            {
                Action = LogActions.MaintenanceTypeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForNameWithLabel(language, maintenanceName),
            };
        }


        /// <summary>
        /// Same fields as Added under MaintenanceTypeDeleted; the ID stays in DataIDIs.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int maintenanceTypeId, string language, string maintenanceName)
        {
            return new WcfEventLog
            {
                Action = LogActions.MaintenanceTypeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForNameWithLabel(language, maintenanceName),
            };
        }


        /// <summary>
        /// A rename records the language together with the old and new names through
        /// FormatDataFieldForChangeWithLabel, in was-then-is order. Only the name in that one
        /// language is recorded as changing.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int maintenanceTypeId, string language, string nameWas, string nameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MaintenanceTypeNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(language, nameWas, nameIs),
            };
        }


    }
}
