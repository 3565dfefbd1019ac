namespace ToolControlOperations.EventLog.DbChange
{
    using System;
    using ToolControlSystem.Wcf;
    using ToolControlSystem.Enums;

    /// <summary>
    /// Provides helpers for building user-defined field log messages for insert, update, and delete operations.
    /// </summary>
    /// <remarks>These methods create pre-configured log entries for specific UDF change scenarios,
    /// ensuring consistent log formatting and content. All log builders use the provided employee ID and can
    /// optionally use a specified event time; if no timestamp is supplied, the current UTC time is used.</remarks>
    public static class UserDefinedFieldLogBuilder
    {
        /// <summary>
        /// Creates a WcfEventLog instance representing the addition of a user-defined field definition.
        /// </summary>
        /// <remarks>The log entry uses the root location ID and indicates that the operation is classified as
        /// 'UDF definition inserted'. This method is typically used to generate audit or diagnostic logs for UDF creation
        /// events.</remarks>
        /// <param name="eventTime">The date and time the UDF definition was inserted. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The unique identifier of the employee performing the insert operation.</param>
        /// <param name="targetTable">The target user-defined field type to which the definition applies.</param>
        /// <param name="name">The name of the user-defined field definition that was added. This value is recorded in the log entry.</param>
        /// <returns>A WcfEventLog object containing log information about the UDF definition insert operation.</returns>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, UserDefinedFieldTargets targetTable, string name)
        {
            // The three UDF builders share every field except Action and Data, so a filter on
            // DataType UserDefinedFieldTarget with DataIDIs holding the target enum value finds all of
            // them; keep that pairing identical across the three. ParentSourceID is always the
            // root location because a field definition belongs to no single location. eventTime is
            // taken as given with no conversion, so a caller passing local time stores local time,
            // while the null fallback is UTC.
            return new WcfEventLog
            {
                Action = LogActions.UdfDefinitionInserted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.UserDefinedFieldTarget,
                DataIDIs = (int)targetTable,
                Data = name
            };
        }

        /// <summary>
        /// Creates a log entry indicating that a user-defined field definition was removed.
        /// </summary>
        /// <remarks>This method is typically used to generate audit log entries for changes to user-defined
        /// field definitions. The log entry includes information about the employee who performed the deletion and the
        /// type of data field that was deleted.</remarks>
        /// <param name="eventTime">The date and time the user-defined field definition was deleted. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The unique identifier of the employee who performed the deletion.</param>
        /// <param name="targetTable">The table containing the user-defined field that was deleted.</param>
        /// <param name="name">The name of the user-defined field definition that was removed.</param>
        /// <returns>A WcfEventLog instance representing the log entry for the user-defined field definition deletion.</returns>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, UserDefinedFieldTargets targetTable, string name)
        {
            // Mirrors Added field for field, so insert and delete entries for one definition
            // differ only in Action; changing the layout here without changing Added splits one
            // definition's history across two shapes. The cast of targetTable stores the enum's
            // numeric value, so renumbering UserDefinedFieldTargets changes how older entries
            // read.
            return new WcfEventLog
            {
                Action = LogActions.UdfDefinitionDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.UserDefinedFieldTarget,
                DataIDIs = (int)targetTable,
                Data = name
            };
        }

        /// <summary>
        /// Creates a log entry to record that the internal name of a user-defined field definition has changed.
        /// </summary>
        /// <param name="eventTime">The date and time at which the log entry is created. If null, the current UTC time is used.</param>
        /// <param name="employeeId">The identifier of the employee performing the name change operation.</param>
        /// <param name="targetTable">The type of user-defined field whose name is being changed.</param>
        /// <param name="language">The language code for the changed UDF name.</param>
        /// <param name="nameWas">The previous internal name of the user-defined field.</param>
        /// <param name="nameIs">The new internal name assigned to the user-defined field.</param>
        /// <returns>A WcfEventLog instance containing details of the name change event.</returns>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, UserDefinedFieldTargets targetTable, string language, string nameWas, string nameIs)
        {
            // Unlike Added and Deleted, Data is a formatted string carrying the language label and
            // both names, not a bare name, so readers of UdfDefinitionNameChanged must parse it
            // differently. A language change alone with equal nameWas and nameIs still produces an
            // entry; nothing here skips no-op changes.
            return new WcfEventLog
            {
                Action = LogActions.UdfDefinitionNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.UserDefinedFieldTarget,
                DataIDIs = (int)targetTable,
                Data = EventLog.FormatDataFieldForChangeWithLabel(language, nameWas, nameIs)
            };
        }
    }
}
