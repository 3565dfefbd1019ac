/*
 * Builds event-log records for database changes to a device's compartments. Each public factory
 * forwards to CreateLog with its own LogActions value. CreateLog gets a device-level record from
 * EventLogInfo and then marks it as compartment data, keyed by compartment number, with the tool
 * id attached when one is given. Data defaults to the compartment type, and only TypeChanged
 * replaces it with a was/is pair.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public static class CompartmentLogBuilder
    {
        /// <summary>
        /// toolId is nullable here and in Deleted, but ToolRemoved and ToolAdded require one.
        /// </summary>
        public static WcfEventLog Added(
            EventLogInfo deviceInfo,
            int compartmentNumber,
            CompartmentTypes type,
            int? toolId,
            DateTime? eventTime = null) =>
            CreateLog(
                LogActions.DbChangeCompartmentAdded,
                deviceInfo,
                compartmentNumber,
                type,
                toolId,
                eventTime: eventTime);

        public static WcfEventLog Deleted(
            EventLogInfo deviceInfo,
            int compartmentNumber,
            CompartmentTypes type,
            int? toolId,
            DateTime? eventTime = null) =>
            CreateLog(
                LogActions.DbChangeCompartmentDeleted,
                deviceInfo,
                compartmentNumber,
                type,
                toolId,
                eventTime: eventTime);

        public static WcfEventLog ToolRemoved(
            EventLogInfo deviceInfo,
            int compartmentNumber,
            CompartmentTypes type,
            int toolId,
            DateTime? eventTime = null) =>
            CreateLog(
                LogActions.DbChangeCompartmentToolRemoved,
                deviceInfo,
                compartmentNumber,
                type,
                toolId,
                eventTime: eventTime);

        public static WcfEventLog ToolAdded(
            EventLogInfo deviceInfo,
            int compartmentNumber,
            CompartmentTypes type,
            int toolId,
            DateTime? eventTime = null) =>
            CreateLog(
                LogActions.DbChangeCompartmentToolAdded,
                deviceInfo,
                compartmentNumber,
                type,
                toolId,
                eventTime: eventTime);

        /// <summary>
        /// Parameters arrive as typeIs then typeWas, but the formatter takes the old value first.
        /// Swapping the arguments at a call site makes the entry read backwards.
        /// </summary>
        public static WcfEventLog TypeChanged(
            EventLogInfo deviceInfo,
            int compartmentNumber,
            CompartmentTypes typeIs,
            CompartmentTypes typeWas,
            DateTime? eventTime = null)
        {
            var data = EventLog.FormatDataFieldForChangeWithLabel("Type", typeWas.ToString(), typeIs.ToString());
            // No tool id is passed, so ToolId is null. typeIs is still given as type, but Data
            // does not use it because data overrides the default text.
            return CreateLog(
                LogActions.DbChangeCompartmentTypeChanged,
                deviceInfo,
                compartmentNumber,
                typeIs,
                null,
                data,
                eventTime);
        }

        private static WcfEventLog CreateLog(
            LogActions action,
            EventLogInfo deviceInfo,
            int compartmentNumber,
            CompartmentTypes type,
            int? toolId,
            string dataOverride = null,
            DateTime? eventTime = null)
        {
            // eventTime is passed on as given, possibly null, rather than replaced with UtcNow
            // here. Without an override, Data reads "Type= " followed by type's ToString text.
            var log = deviceInfo.CreateEventLogDevice(
                action,
                eventTime,
                dataOverride ?? $"Type= {type}");
            // These fields are set after the factory call, so they replace whatever
            // CreateEventLogDevice put in them.
            log.DataType = EventLogDataTypes.Compartment;
            log.DataIDIs = compartmentNumber;
            log.ToolId = toolId;
            return log;
        }
    }
}
