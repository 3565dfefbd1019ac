/*
 * Builds in-memory audit records for edits to a status type's configuration, with one static
 * factory per kind of change. Each factory fills a new WcfEventLog with its own LogActions value,
 * the acting employee, the status type id as DataIDIs, the root location as parent source and the
 * StatusTypes data type, then returns it without saving or sending it. The text, color and
 * behavior factories also put a before/after pair into Data through EventLog's formatting helpers.
 * The enable/disable factories leave Data alone, because the action already says which way the
 * setting moved. The methods share no state, so they can be called in any order.
 */
using System;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Unified logging builders for StatusType configuration changes.
    /// Generates appropriate LogActions for each status-type-related field change.
    /// </summary>
    public static class StatusTypeLogBuilder
    {
        /// <summary>
        /// Log custom text changed for a status type.
        /// </summary>
        public static WcfEventLog CustomTextChanged(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId,
            string language,
            string customTextWas,
            string customTextIs)
        {
            // Each factory starts from a fresh WcfEventLog, so the returned object belongs to the
            // caller and no two calls share a record.
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeCustomTextChanged;
            // A null eventTime falls back to the UTC clock at build time. A supplied value is
            // stored as given, with no conversion of its Kind, so a caller that passes a local
            // time gets a local time in the log.
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            // The record is placed under EventLog.ROOT_LOCATION_ID rather than under any specific
            // location, and every builder in this class does the same.
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            // Only the "is" id is set. For statusTypeId 12 the record gets DataIDIs 12, which is
            // what links the entry back to the edited status type.
            log.DataIDIs = statusTypeId;
            // The language string becomes the label beside the old and new text, so one call
            // covers one language. Edits in three languages need three calls and produce three
            // records.
            log.Data = EventLog.FormatDataFieldForChangeWithLabel(language, customTextWas, customTextIs);

            return log;
        }

        /// <summary>
        /// Log abbreviated text changed for a status type.
        /// </summary>
        public static WcfEventLog AbbrevTextChanged(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId,
            string language,
            string abbrevTextWas,
            string abbrevTextIs)
        {
            // This has the same shape as CustomTextChanged. Only the action differs, and that
            // value is what tells the two kinds of text edit apart when the log is read.
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeAbbrevTextChanged;
            // Two builders called back to back with a null eventTime each read the clock
            // separately, so their times can differ slightly. Pass one shared value to give a
            // batch of records the same time.
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;
            // As with custom text, the label is the language. Null or empty before/after strings
            // are passed unchanged to the formatter, and its handling decides what ends up in
            // Data.
            log.Data = EventLog.FormatDataFieldForChangeWithLabel(language, abbrevTextWas, abbrevTextIs);

            return log;
        }

        /// <summary>
        /// Log background color changed for a status type.
        /// </summary>
        public static WcfEventLog BackgroundColorChanged(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId,
            string colorWas,
            string colorIs)
        {
            // The colors arrive as strings that the caller has already formatted. This builder
            // does not parse or validate them.
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeBackgroundColorChanged;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;
            // Unlike the text builders, there is no language parameter here, so the color pair
            // goes through the unlabeled FormatDataFieldForChange.
            log.Data = EventLog.FormatDataFieldForChange(colorWas, colorIs);

            return log;
        }

        /// <summary>
        /// Log Toolbox tool enabled for a status type.
        /// </summary>
        public static WcfEventLog ToolboxToolEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            // The toggle builders take no before/after values. The direction of the change lives
            // only in the chosen LogActions member, so calling Enabled for a setting that was
            // turned off records the wrong event.
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeToolboxToolEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            // Data is never assigned in this builder, so it keeps whatever default WcfEventLog
            // gives it.
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Toolbox tool disabled for a status type.
        /// </summary>
        public static WcfEventLog ToolboxToolDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This pairs with ToolboxToolEnabled. Nothing here checks that the flag actually
            // changed, so deciding whether to log, and which of the two to call, is up to the
            // caller.
            log.Action = LogActions.StatusTypeToolboxToolDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Toolbox device enabled for a status type.
        /// </summary>
        public static WcfEventLog ToolboxDeviceEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // Tool and device settings are separate actions even within the same area. Enabling
            // both for Toolbox takes two calls and yields two records.
            log.Action = LogActions.StatusTypeToolboxDeviceEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Toolbox device disabled for a status type.
        /// </summary>
        public static WcfEventLog ToolboxDeviceDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // The action is the only field that sets this record apart from ToolboxDeviceEnabled.
            // Every other assignment is identical.
            log.Action = LogActions.StatusTypeToolboxDeviceDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Locker tool enabled for a status type.
        /// </summary>
        public static WcfEventLog LockerToolEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            // The record is only built, not stored. The caller must hand it on to whatever
            // persists event logs, or the change goes unrecorded.
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeLockerToolEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Locker tool disabled for a status type.
        /// </summary>
        public static WcfEventLog LockerToolDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeLockerToolDisabled;
            // A null eventTime gives DateTime.UtcNow. A non-null value, such as a time captured
            // earlier in the same save, is copied through unchanged.
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Locker device enabled for a status type.
        /// </summary>
        public static WcfEventLog LockerDeviceEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // employeeId is stored as given, so 7 becomes EmployeeId 7. No check is made that it
            // is positive or refers to an existing employee.
            log.Action = LogActions.StatusTypeLockerDeviceEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Locker device disabled for a status type.
        /// </summary>
        public static WcfEventLog LockerDeviceDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This is the device counterpart of LockerToolDisabled. Swapping the two actions would
            // file a device change under the tool setting.
            log.Action = LogActions.StatusTypeLockerDeviceDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log ToolCrib tool enabled for a status type.
        /// </summary>
        public static WcfEventLog ToolCribToolEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // The field assignments can run in any order, because none of them reads another.
            log.Action = LogActions.StatusTypeToolCribToolEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log ToolCrib tool disabled for a status type.
        /// </summary>
        public static WcfEventLog ToolCribToolDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This mirrors ToolCribToolEnabled. The only difference is the action, which records
            // that the setting was switched off.
            log.Action = LogActions.StatusTypeToolCribToolDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log DropOffBox tool enabled for a status type.
        /// </summary>
        public static WcfEventLog DropOffBoxToolEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // DataType StatusTypes together with DataIDIs identifies which table and row the entry
            // concerns, so both must stay in step if the id type changes.
            log.Action = LogActions.StatusTypeDropOffBoxToolEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log DropOffBox tool disabled for a status type.
        /// </summary>
        public static WcfEventLog DropOffBoxToolDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // No value travels with a disable event. A reader learns the new state from the action
            // alone.
            log.Action = LogActions.StatusTypeDropOffBoxToolDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Portal tool enabled for a status type.
        /// </summary>
        public static WcfEventLog PortalToolEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // With employeeId 7 and statusTypeId 12, the result is EmployeeId 7, DataIDIs 12,
            // ParentSourceID set to the root, and EventTime set to the given time or the current
            // UTC time.
            log.Action = LogActions.StatusTypePortalToolEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Portal tool disabled for a status type.
        /// </summary>
        public static WcfEventLog PortalToolDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This is the disabled half of the Portal tool pair. The assignments match
            // PortalToolEnabled line for line apart from the action.
            log.Action = LogActions.StatusTypePortalToolDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log ToolCrib device enabled for a status type.
        /// </summary>
        public static WcfEventLog ToolCribDeviceEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // The ToolCrib device toggle is kept separate from the ToolCrib tool toggle, so each
            // one is logged on its own.
            log.Action = LogActions.StatusTypeToolCribDeviceEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log ToolCrib device disabled for a status type.
        /// </summary>
        public static WcfEventLog ToolCribDeviceDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // Changing which action this assigns alters how existing readers of the log classify
            // the event, so the action must stay paired with its method name.
            log.Action = LogActions.StatusTypeToolCribDeviceDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log DropOffBox device enabled for a status type.
        /// </summary>
        public static WcfEventLog DropOffBoxDeviceEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // A statusTypeId of zero or a negative number is stored as is. Nothing here rejects
            // it.
            log.Action = LogActions.StatusTypeDropOffBoxDeviceEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log DropOffBox device disabled for a status type.
        /// </summary>
        public static WcfEventLog DropOffBoxDeviceDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This is the DropOffBox device counterpart to DropOffBoxToolDisabled, with the same
            // fields and a different action.
            log.Action = LogActions.StatusTypeDropOffBoxDeviceDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Portal device enabled for a status type.
        /// </summary>
        public static WcfEventLog PortalDeviceEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // As with the other toggles, ParentSourceID is the root rather than a Portal-specific
            // location.
            log.Action = LogActions.StatusTypePortalDeviceEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Portal device disabled for a status type.
        /// </summary>
        public static WcfEventLog PortalDeviceDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This closes the Portal device pair. Only the action separates it from
            // PortalDeviceEnabled.
            log.Action = LogActions.StatusTypePortalDeviceDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log behavior changed for a status type.
        /// </summary>
        public static WcfEventLog BehaviorChanged(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId,
            string behaviorWas,
            string behaviorIs)
        {
            // The behavior arrives as text already rendered by the caller, so the log stores
            // whatever wording the caller chose, not an enum value.
            var log = new WcfEventLog();
            log.Action = LogActions.StatusTypeBehaviorChanged;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;
            // This uses the unlabeled formatter, like the background color. Old and new behavior,
            // for example "A" then "B", become the before/after pair in Data.
            log.Data = EventLog.FormatDataFieldForChange(behaviorWas, behaviorIs);

            return log;
        }

        /// <summary>
        /// Log return clear prompt enabled for a status type.
        /// </summary>
        public static WcfEventLog ReturnClearPromptEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This flag is logged as a pair of actions rather than as a before/after value, so the
            // Data field stays unset.
            log.Action = LogActions.StatusTypeReturnClearPromptEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log return clear prompt disabled for a status type.
        /// </summary>
        public static WcfEventLog ReturnClearPromptDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // The disabled counterpart assigns the same fields. An unchanged setting still
            // produces a record if the caller calls this anyway.
            log.Action = LogActions.StatusTypeReturnClearPromptDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log block set when present enabled for a status type.
        /// </summary>
        public static WcfEventLog BlockSetWhenPresentEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This setting uses the same toggle shape as the tool and device settings: an action,
            // an employee, a status type id and a time, with no payload.
            log.Action = LogActions.StatusTypeBlockSetWhenPresentEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log block set when present disabled for a status type.
        /// </summary>
        public static WcfEventLog BlockSetWhenPresentDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This is the disabled half of the BlockSetWhenPresent pair, built identically apart
            // from its action.
            log.Action = LogActions.StatusTypeBlockSetWhenPresentDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Andon custom blink enabled for a status type.
        /// </summary>
        public static WcfEventLog AndonCustomBlinkEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // Custom blink and custom solid are separate settings with their own action pairs, so
            // turning one on while turning the other off takes two calls.
            log.Action = LogActions.StatusTypeAndonCustomBlinkEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Andon custom blink disabled for a status type.
        /// </summary>
        public static WcfEventLog AndonCustomBlinkDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // A null eventTime here, as everywhere in this class, means the record is timed when
            // it is built rather than when the change was made.
            log.Action = LogActions.StatusTypeAndonCustomBlinkDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Andon custom solid enabled for a status type.
        /// </summary>
        public static WcfEventLog AndonCustomSolidEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // The returned record is complete as far as this class goes. Any further fields
            // WcfEventLog has are left for the caller to set.
            log.Action = LogActions.StatusTypeAndonCustomSolidEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Andon custom solid disabled for a status type.
        /// </summary>
        public static WcfEventLog AndonCustomSolidDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This is the disabled half of the custom solid pair. Only the action differs from
            // AndonCustomSolidEnabled.
            log.Action = LogActions.StatusTypeAndonCustomSolidDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Suppress Andon custom enabled for a status type.
        /// </summary>
        public static WcfEventLog SuppressAndonCustomEnabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This suppression setting has its own enable/disable actions, separate from the blink
            // and solid settings above.
            log.Action = LogActions.StatusTypeSuppressAndonCustomEnabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }

        /// <summary>
        /// Log Suppress Andon custom disabled for a status type.
        /// </summary>
        public static WcfEventLog SuppressAndonCustomDisabled(
            DateTime? eventTime,
            int employeeId,
            int statusTypeId)
        {
            var log = new WcfEventLog();
            // This is the last toggle builder. Like the rest, it returns a new unsaved record with
            // Data left unset.
            log.Action = LogActions.StatusTypeSuppressAndonCustomDisabled;
            log.EventTime = eventTime ?? DateTime.UtcNow;
            log.EmployeeId = employeeId;
            log.ParentSourceID = EventLog.ROOT_LOCATION_ID;
            log.DataType = EventLogDataTypes.StatusTypes;
            log.DataIDIs = statusTypeId;

            return log;
        }
    }
}
