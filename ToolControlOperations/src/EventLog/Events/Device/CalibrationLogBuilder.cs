/*
 * Builds calibration and camera-setting event records through CreateEventLogDevice. Calibration
 * start, completion and cancellation carry the calibration type as data, plus the drawer, which
 * may be null. Camera-setting changes pass the old and new values through
 * EventLog.FormatDataFieldForChange to build the data text.
 */
using System;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events.Device
{
    public static class CalibrationLogBuilder
    {
        public static WcfEventLog Started(EventLogInfo deviceInfo, string calibrationType, int? drawer, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.CalibrationStarted, eventTime, calibrationType);
            logEvent.Drawer = drawer;
            return logEvent;
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, string calibrationType, int? drawer, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.CalibrationCompleted, eventTime, calibrationType);
            logEvent.Drawer = drawer;
            return logEvent;
        }

        /// <summary>
        /// Data joins the calibration type and the error condition's DevInfo text with ": ".
        /// </summary>
        public static WcfEventLog Canceled(EventLogInfo deviceInfo, string calibrationType, int? drawer, ConditionInfo errorCondition, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.CalibrationCanceled, eventTime, data: calibrationType + ": " + errorCondition.DevInfo());
            logEvent.Drawer = drawer;
            return logEvent;
        }

        /// <summary>
        /// Dark target intensity changes get a "DT: " prefix ahead of the formatted change. Both
        /// kinds share one action and are told apart only by the data text.
        /// </summary>
        public static WcfEventLog TargetIntensityChanged(EventLogInfo deviceInfo, string valueWas, string valueIs, bool isDarkTargetIntensity = false, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.CameraTargetIntensityChanged, eventTime, (isDarkTargetIntensity ? "DT: " : string.Empty) + EventLog.FormatDataFieldForChange(valueWas, valueIs));
        }

        public static WcfEventLog ShutterWidthChanged(EventLogInfo deviceInfo, string valueWas, string valueIs, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.CameraShutterWidthChanged, eventTime, data: EventLog.FormatDataFieldForChange(valueWas, valueIs));
        }

        /// <summary>
        /// Each bin array is joined with commas before formatting, so {1,2} and {1,3} become "1,2"
        /// and "1,3". If the formatter returns null, an empty string is passed instead.
        /// </summary>
        public static WcfEventLog ColorTagBinsChanged(EventLogInfo deviceInfo, int[] valueWas, int[] valueIs, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.CameraColorTagBinsChanged, eventTime, EventLog.FormatDataFieldForChange(
                string.Join(",", valueWas), 
                string.Join(",", valueIs)) ?? "");
        }

        /// <summary>
        /// The flag selects between the enabled and disabled actions; no data is attached.
        /// </summary>
        public static WcfEventLog CameraRgbProtectionChanged(EventLogInfo deviceInfo, bool isEnabled, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(isEnabled
                ? LogActions.CameraRgbProtectionEnabled
                : LogActions.CameraRgbProtectionDisabled, eventTime);
        }
    }
}
