/*
 * Builds event-log records for device training, at drawer level and at tool level. Every factory
 * gets a device record from EventLogInfo with its training action and the given time, then sets
 * the drawer; tool-level factories also set the tool and pocket. Free text goes in the data
 * argument. That text is the training options for start, completion and new-tool runs, the failure
 * text for failures, and the new scale factor for rectangle corrections.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events.Device
{
    public static class TrainingLogBuilder
    {
        /// <summary>
        /// eventTime is optional and handed on as given, possibly null, rather than defaulted to
        /// UtcNow here.
        /// </summary>
        public static WcfEventLog DrawerStarted(
            int drawer,
            EventLogInfo deviceInfo,
            string trainingOptions,
            DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingStarted,
                eventTime,
                trainingOptions);
            log.Drawer = drawer;
            return log;
        }

        public static WcfEventLog DrawerCompleted(
            int drawer,
            EventLogInfo deviceInfo,
            string trainingOptions,
            DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingCompleted,
                eventTime,
                trainingOptions);
            log.Drawer = drawer;
            return log;
        }

        /// <summary>
        /// Same layout as DrawerStarted, but the data argument carries failure text instead of
        /// training options. A reader of Data must check the action to know which kind of text it
        /// holds.
        /// </summary>
        public static WcfEventLog DrawerFailed(
            int drawer,
            EventLogInfo deviceInfo,
            string failure,
            DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingFailed,
                eventTime,
                failure);
            log.Drawer = drawer;
            return log;
        }

        /// <summary>
        /// Uses the TrainingNewStarted action and otherwise matches DrawerStarted.
        /// </summary>
        public static WcfEventLog DrawerNewTools(
            int drawer,
            EventLogInfo deviceInfo,
            string trainingOptions,
            DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingNewStarted,
                eventTime,
                trainingOptions);
            log.Drawer = drawer;
            return log;
        }

        /// <summary>
        /// For tool-level entries DataIDIs holds the pocket id under the Pockets data type. Tool
        /// started, completed and failed all share this layout, so reports can join them by pocket.
        /// </summary>
        public static WcfEventLog ToolStarted(
            int drawer,
            int toolId,
            int pocketId,
            EventLogInfo deviceInfo,
            DateTime? eventTime = null)
        {
            // Only action and time are passed; tool, drawer and pocket go into the record's own
            // fields below.
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingToolStarted,
                eventTime);
            log.ToolId = toolId;
            log.Drawer = drawer;
            log.DataIDIs = pocketId;
            log.DataType = EventLogDataTypes.Pockets;
            return log;
        }

        public static WcfEventLog ToolCompleted(
            int drawer,
            int toolId,
            int pocketId,
            EventLogInfo deviceInfo,
            DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingToolCompleted,
                eventTime);
            log.ToolId = toolId;
            log.Drawer = drawer;
            log.DataIDIs = pocketId;
            log.DataType = EventLogDataTypes.Pockets;
            return log;
        }

        public static WcfEventLog ToolFailed(
            int drawer,
            int toolId,
            int pocketId,
            EventLogInfo deviceInfo,
            string failure,
            DateTime? eventTime = null)
        {
            // The failure text goes in the data argument, while the drawer, tool and pocket fields
            // follow ToolStarted's layout.
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingToolFailed,
                eventTime,
                failure);
            log.ToolId = toolId;
            log.Drawer = drawer;
            log.DataIDIs = pocketId;
            log.DataType = EventLogDataTypes.Pockets;
            return log;
        }

        public static WcfEventLog DrawerRectanglesScaleFactorCorrected(
            int drawer,
            double newScaleFactor,
            EventLogInfo deviceInfo,
            DateTime? eventTime = null)
        {
            // "F4" rounds to four decimal places in the current culture, so 1.23456 is written as
            // "1.2346" where the decimal mark is a period.
            var log = deviceInfo.CreateEventLogDevice(
                LogActions.TrainingDrawerRectsCorrected,
                eventTime,
                newScaleFactor.ToString("F4"));
            log.Drawer = drawer;
            return log;
        }
    }
}
