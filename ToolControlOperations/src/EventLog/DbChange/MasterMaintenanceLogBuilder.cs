/*
 * Builds WcfEventLog audit entries for changes to a master tool's maintenance settings: adding or
 * deleting a maintenance type, and changing its overdue or warning thresholds in days, maintenance
 * cycles, times issued or uses. Each method returns a new entry and does nothing else, so storing
 * or sending it is up to the caller. Added and Deleted put the maintenance type text straight into
 * Data. The nine threshold methods instead pass that text as a label, with the old and new values,
 * to EventLog.FormatDataFieldForChangeWithLabel. Apart from Action and Data, all eleven methods
 * fill the entry the same way.
 */
using System;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Static factories for maintenance-threshold audit entries on a master tool. Every entry is
    /// filed under the root location with DataType MasterTools and DataIDIs set to the master tool
    /// id, so entries from all these methods share one lookup key per tool.
    /// </summary>
    public class MasterMaintenanceLogBuilder
    {
        /// <summary>
        /// Records a maintenance type being attached to the master tool. A null eventTime is
        /// replaced with DateTime.UtcNow at the moment of the call, so defaulted entries carry UTC
        /// time. employeeId is stored exactly as given, with no translation of -1.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = maintenanceTypeCustomText
            };
        }

        /// <summary>
        /// Mirror of Added with the Deleted action. Data again holds the bare maintenance type
        /// text, so an added/deleted pair for the same type and tool has the same Data and DataIDIs
        /// and differs only in Action and time.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = maintenanceTypeCustomText
            };
        }


        /// <summary>
        /// The three strings go to FormatDataFieldForChangeWithLabel in the order label, old, new.
        /// The values are already strings, so the caller decides how numbers are rendered. Example:
        /// OverdueDaysChanged(null, 7, 42, "Calibration", "30", "45") yields Action
        /// MasterMaintenanceOverdueDaysChanged, EventTime now in UTC, EmployeeId 7, DataIDIs 42,
        /// and Data formatted from ("Calibration", "30", "45").
        /// </summary>
        public static WcfEventLog OverdueDaysChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string daysWas, string daysIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueDaysChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, daysWas, daysIs)
            };
        }

        /// <summary>
        /// Same shape as OverdueDaysChanged and differs only in Action. Calling one in place of the
        /// other would file the change under the other threshold with no other visible difference
        /// in the entry.
        /// </summary>
        public static WcfEventLog InitialOverdueDaysChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string daysWas, string daysIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceInitialOverdueDaysChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, daysWas, daysIs)
            };
        }

        /// <summary>
        /// Cycle-count variant of the overdue threshold. Arguments follow the same label, was, is
        /// order, and swapping was and is would record the change backwards.
        /// </summary>
        public static WcfEventLog OverdueMaintenanceCyclesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string maintenanceCyclesWas, string maintenanceCyclesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueMaintenanceCyclesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, maintenanceCyclesWas, maintenanceCyclesIs)
            };
        }

        /// <summary>
        /// Overdue threshold counted in times issued. The strings are not checked here, so null or
        /// empty values reach the formatter unchanged.
        /// </summary>
        public static WcfEventLog OverdueTimesIssuedsChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string timesIssuedWas, string timesIssuedIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueTimesIssuedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, timesIssuedWas, timesIssuedIs)
            };
        }

        /// <summary>
        /// Overdue threshold counted in uses; identical to the other overdue builders except for
        /// its Action value.
        /// </summary>
        public static WcfEventLog OverdueUsesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string usesWas, string usesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueUsesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, usesWas, usesIs)
            };
        }

        /// <summary>
        /// First of the four warning-threshold builders. They match the overdue ones other than
        /// InitialOverdueDaysChanged one for one (days, maintenance cycles, times issued, uses) and
        /// differ from them only in Action.
        /// </summary>
        public static WcfEventLog WarningDaysChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string daysWas, string daysIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningDaysChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, daysWas, daysIs)
            };
        }

        /// <summary>
        /// Warning threshold in maintenance cycles, with old and new counts passed as
        /// already-formatted strings.
        /// </summary>
        public static WcfEventLog WarningMaintenanceCyclesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string maintenanceCyclesWas, string maintenanceCyclesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningMaintenanceCyclesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, maintenanceCyclesWas, maintenanceCyclesIs)
            };
        }

        /// <summary>
        /// Warning threshold in times issued; the label, was, is order is the same as in every
        /// other threshold builder here.
        /// </summary>
        public static WcfEventLog WarningTimesIssuedsChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string timesIssuedWas, string timesIssuedIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningTimesIssuedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, timesIssuedWas, timesIssuedIs)
            };
        }

        /// <summary>
        /// Warning threshold in uses, the last of the warning variants.
        /// </summary>
        public static WcfEventLog WarningUsesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string usesWas, string usesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningUsesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, usesWas, usesIs)
            };
        }
    }
}
