using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Signals
{
    public static class SignalsLogBuilder
    {
        /// <summary>
        /// Returns true when Action is SignalStatusSync or the raw value 8210 or 8211, which are
        /// exactly the actions the three builders below set, so every entry they create passes this
        /// check.
        /// </summary>
        public static Boolean IsSignal(WcfEventLog eventLog)
        {
            return eventLog.Action == LogActions.SignalStatusSync
                || (Int32)eventLog.Action == 8210
                || (Int32)eventLog.Action == 8211;
        }

        /// <summary>
        /// A null eventTime falls back to the current UTC time, and only Action and EventTime are
        /// filled in.
        /// </summary>
        public static WcfEventLog ToolStatusSync(DateTime? eventTime)
        {
            return new WcfEventLog
            {
                Action = LogActions.SignalStatusSync,
                EventTime = eventTime ?? DateTime.UtcNow
            };
        }
        /// <summary>
        /// Set and clear entries differ only in Action (8210 here, 8211 in the clear builder), and
        /// both store the status type id in DataIDIs under DataType StatusTypes.
        /// </summary>
        public static WcfEventLog ToolStatusAdminUpdateSet(DateTime? eventTime, Int32 employeeId, Int32 toolId, Int32 statusTypeId)
        {
            return new WcfEventLog
            {
                Action = (LogActions)8210,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = statusTypeId
            };
        }

        public static WcfEventLog ToolStatusAdminUpdateClear(DateTime? eventTime, Int32 employeeId, Int32 toolId, Int32 statusTypeId)
        {
            return new WcfEventLog()
            {
                Action = (LogActions)8211,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = statusTypeId
            };
        }
    }
}
