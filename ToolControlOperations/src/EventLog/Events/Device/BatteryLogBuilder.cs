/*
 * Builds battery event records through CreateEventLogDevice, putting a battery serial number or an
 * error text into the data field. Unlike most builders in this namespace, these methods take the
 * event time first and the EventLogInfo last.
 */
namespace ToolControlOperations.EventLog.Events.Device
{
    using System;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    public static class BatteryLogBuilder
    {
        public static WcfEventLog Ejected(DateTime? eventTime, string batterySerialNumber, EventLogInfo deviceInfo)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BatteryEjected, eventTime, batterySerialNumber);
        }

        public static WcfEventLog Inserted(DateTime? eventTime, string batterySerialNumber, EventLogInfo deviceInfo)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BatteryInserted, eventTime, batterySerialNumber);
        }

        public static WcfEventLog DataInvalid(DateTime? eventTime, string error, EventLogInfo deviceInfo)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BatteryDataFromServerIncomingMayNotBeValid, eventTime, data: error);
        }

        /// <summary>
        /// The slot is appended in parentheses, with slot 0 shown as UPS. For example, serial S1 in
        /// slot 3 gives "S1 (3)", and in slot 0 gives "S1 (UPS)".
        /// </summary>
        public static WcfEventLog BatteryChargeError(DateTime? eventTime, string serialNumber, int slot, EventLogInfo deviceInfo)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BatteryChargeError, eventTime, data: string.Format("{0} ({1})", serialNumber, slot == 0 ? "UPS" : slot.ToString()));
        }
        
        /// <summary>
        /// Uses the same data format as BatteryChargeError; only the action differs.
        /// </summary>
        public static WcfEventLog BatteryFailedError(DateTime? eventTime, string serialNumber, int slot, EventLogInfo deviceInfo)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BatteryFailedError, eventTime, data: string.Format("{0} ({1})", serialNumber, slot == 0 ? "UPS" : slot.ToString()));
        }
    }
}
