/*
 * Produces WcfEventLog entries for report additions, deletions and edits; each factory only builds
 * and returns the object. Added, Deleted and DataChanged put the localized GUIStrings.Name label
 * in front of the name, giving text such as "<label> = Monthly". The two edit factories hand old
 * and new values to EventLog.FormatDataFieldForChange instead. A null eventTime is replaced with
 * DateTime.UtcNow.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Static factories for report log entries. Each entry is rooted at EventLog.ROOT_LOCATION_ID
    /// with DataType Reports. Here employeeId is always stored as given, with no -1 mapping.
    /// </summary>
    public static class ReportLogBuilder
    {
        /// <summary>
        /// The report id is written to DataIDIs. A null name concatenates as an empty string, so
        /// Data then ends with " = ".
        /// </summary>
        public static ToolControlSystem.Wcf.WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new ToolControlSystem.Wcf.WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ReportAdd,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = GUIStrings.Name + " = " + name
            };
        }

        /// <summary>
        /// Identical to Added except for the ReportDelete action; the removed report's id still
        /// goes into DataIDIs.
        /// </summary>
        public static ToolControlSystem.Wcf.WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new ToolControlSystem.Wcf.WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ReportDelete,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = GUIStrings.Name + " = " + name
            };
        }

        #region Changes

        /// <summary>
        /// Data holds nameWas and then nameIs, in that order, as formatted by
        /// FormatDataFieldForChange.
        /// </summary>
        public static ToolControlSystem.Wcf.WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string nameWas, string nameIs)
        {
            return new ToolControlSystem.Wcf.WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ReportEditName,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs)
            };
        }

        /// <summary>
        /// Follows the same pattern as NameChanged for the description text; both strings are
        /// passed through unchanged.
        /// </summary>
        public static ToolControlSystem.Wcf.WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId, int id, string descriptionWas, string descriptionIs)
        {
            return new ToolControlSystem.Wcf.WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ReportEditDescription,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChange(descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// Marks that a report's data changed without recording what changed. Like Added, Data
        /// holds only the labelled current name.
        /// </summary>
        public static ToolControlSystem.Wcf.WcfEventLog DataChanged(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new ToolControlSystem.Wcf.WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ReportData,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = GUIStrings.Name + " = " + name
            };
        }

        #endregion
    }
}
