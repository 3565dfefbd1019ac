/*
 * Builds WcfEventLog audit entries for edits to a master tool's own settings. These cover
 * creation, deactivation and reactivation, description, part number, issue unit and behavior,
 * issue and return verification, default tolerance, image, two boolean flags and user-defined
 * fields. Every method returns a new entry keyed by the tool id and leaves storing it to the
 * caller. Text changes are packed into Data by EventLog.FormatDataFieldForChange, or by
 * FormatDataFieldForChangeWithLabel when a field title is needed; boolean changes are turned into
 * strings first. Five methods route employeeId through CheckEmployeeId, which maps -1 to null, and
 * the rest store it as given.
 */
using System;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Audit entries for changes to a master tool's own fields. All of them are filed under the
    /// root location with DataType MasterTools, so the tool id in DataIDIs is the only key that
    /// tells tools apart.
    /// </summary>
    public static class MasterToolLogBuilder
    {
        /// <summary>
        /// Creation entry with no Data. EmployeeId goes through CheckEmployeeId, so a call with
        /// employeeId -1 produces an entry whose EmployeeId is null rather than -1.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// Deactivation entry with no Data. Unlike Added, employeeId is copied directly, so -1 is
        /// stored as -1.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// Counterpart of Deactivated, identical except for Action.
        /// </summary>
        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// Old and new description go to FormatDataFieldForChange in was, is order without a label,
        /// since the Action already names the field. An employeeId of -1 becomes null.
        /// </summary>
        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId, int masterToolId, string descriptionWas, string descriptionIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolDescriptionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// Records only the new issue behavior name, not the previous one, so Data holds a single
        /// value rather than a formatted change. employeeId -1 becomes null.
        /// </summary>
        public static WcfEventLog IssueBehaviorSet(DateTime? eventTime, int employeeId, int masterToolId, string issueBehaviorName)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolIssueBehaviorSet,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = issueBehaviorName
            };
        }

        /// <summary>
        /// Image change entry with no Data, so the log shows that the image changed but not what it
        /// was or became.
        /// </summary>
        public static WcfEventLog ImageUpdatedChanged(DateTime? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolImageUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// Issue unit change, stored as formatted was/is names. employeeId passes through
        /// CheckEmployeeId.
        /// </summary>
        public static WcfEventLog IssueUnitChanged(DateTime? eventTime, int employeeId, int masterToolId,
                                                   string issueUnitNameWas, string issueUnitNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolIssueUnitChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(issueUnitNameWas, issueUnitNameIs)
            };
        }

        /// <summary>
        /// Issue verification change, with the employee id stored unmapped.
        /// </summary>
        public static WcfEventLog IssueVerifyChanged(DateTime? eventTime, int employeeId, int masterToolId,
                                                     string verificationNameWas, string verificationNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolIssueVerifyChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(verificationNameWas, verificationNameIs)
            };
        }

        /// <summary>
        /// Part number change, logged under the MasterToolGenericInformationPartNumberChanged
        /// action. An employeeId of -1 is mapped to null.
        /// </summary>
        public static WcfEventLog PartNumberChanged(DateTime? eventTime, int employeeId, int masterToolId, string partNumberWas, string partNumberIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolGenericInformationPartNumberChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(partNumberWas, partNumberIs)
            };
        }

        /// <summary>
        /// Return counterpart of IssueVerifyChanged. The two differ only in Action, so the
        /// verification names alone do not tell issue and return apart.
        /// </summary>
        public static WcfEventLog ReturnVerifyChanged(DateTime? eventTime, int employeeId, int masterToolId,
                                                      string verificationNameWas, string verificationNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolReturnVerifyChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(verificationNameWas, verificationNameIs)
            };
        }

        /// <summary>
        /// Tolerance values arrive as strings, so the caller fixes their formatting (units,
        /// decimals) before they reach Data.
        /// </summary>
        public static WcfEventLog DefaultToleranceChanged(DateTime? eventTime, int employeeId, int masterToolId, string defaultToleranceWas, string defaultToleranceIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolDefaultToleranceChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(defaultToleranceWas, defaultToleranceIs)
            };
        }

        /// <summary>
        /// Only the new flag value is passed, and the old value is taken to be its negation.
        /// Example: value true gives FormatDataFieldForChange("False", "True"), and value false
        /// gives ("True", "False"). Calling this when the flag did not change would still log a
        /// flip.
        /// </summary>
        public static WcfEventLog RecordChildEventsChanged(DateTime? eventTime, int employeeId, int masterToolId, bool value)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolRecordChildEventsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange((!value).ToString(), (value).ToString())
            };
        }

        /// <summary>
        /// Same derivation as RecordChildEventsChanged: the old value is !value, and both are
        /// rendered by bool.ToString as True or False.
        /// </summary>
        public static WcfEventLog StatusOnKitMismatchChanged(DateTime? eventTime, int employeeId, int masterToolId, bool value)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolStatusOnKitMismatchChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange((!value).ToString(), (value).ToString())
            };
        }

        /// <summary>
        /// All user-defined fields share one Action, so the field title is passed as the label to
        /// FormatDataFieldForChangeWithLabel to tell them apart. old and newValue fill the was and
        /// is slots.
        /// </summary>
        public static WcfEventLog UserDefinedFieldChanged(DateTime? eventTime, int employeeId, int masterToolId, string title, string old, string newValue)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolUserDefinedFieldChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(title, old, newValue)
            };
        }

        /// <summary>
        /// Maps -1 to null and returns every other id unchanged: 15 stays 15, and 0 stays 0. The
        /// nullable return is what lets callers of this helper leave EmployeeId null on the entry.
        /// </summary>
        private static int? CheckEmployeeId(int empId)
        {
            return empId != -1 ? empId : (int?)null;
        }
    }
}
