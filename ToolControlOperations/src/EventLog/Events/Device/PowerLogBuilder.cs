/*
 * Builds power-state event records: startup, several kinds of shutdown completion or failure, and
 * a fast-boot wake error. Every method except FailedEmergencyBattery goes through
 * CreateEventLogDeviceLoggedOut. Methods that take an employeeId assign it after creation, so it
 * replaces whatever the helper set, even when it is null.
 */
namespace ToolControlOperations.EventLog.Events.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    public static class PowerLogBuilder
    {
        /// <summary>
        /// Takes no employee and adds nothing to the helper's record.
        /// </summary>
        public static WcfEventLog Started(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.PowerStarted, eventTime);
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.PowerCompleted, eventTime);
            logEvent.EmployeeId = employeeId;
            return logEvent;
        }

        public static WcfEventLog CompletedWindowsSession(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.PowerCompletedWindowsUserSession, eventTime);
            logEvent.EmployeeId = employeeId;
            return logEvent;
        }

        public static WcfEventLog CompletedLowBattery(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.PowerCompletedLowBattery, eventTime);
            logEvent.EmployeeId = employeeId;
            return logEvent;
        }

        /// <summary>
        /// The only method here built with CreateEventLogDevice instead of the logged-out variant;
        /// its employeeId still overwrites EmployeeId afterwards.
        /// </summary>
        public static WcfEventLog FailedEmergencyBattery(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.PowerFailedEmergencyBattery, eventTime);
            logEvent.EmployeeId = employeeId;
            return logEvent;
        }
        
        public static WcfEventLog FailedImproper(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.PowerFailedImproper, eventTime);
            logEvent.EmployeeId = employeeId;
            return logEvent;
        }

        public static WcfEventLog ShutdownUnlocked(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.PowerShutdownWhenUnlocked, eventTime);
            logEvent.EmployeeId = employeeId;
            return logEvent;
        }

        /// <summary>
        /// The failed camera numbers are comma-joined after the localized Camera label, so cameras
        /// 1 and 3 give the label plus ": 1,3", and an empty list leaves the label and ": " alone.
        /// No employee is set.
        /// </summary>
        public static WcfEventLog FastBootWakeFromSleepError(EventLogInfo deviceInfo, List<int> cameraNumbersFailed, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDeviceLoggedOut(
                LogActions.FastBootWakeFromSleepError,
                eventTime,
                ToolControlSystem.LocalizedText.GUIStrings.Camera + ": " + string.Join(",", cameraNumbersFailed));
        }
    }
}
