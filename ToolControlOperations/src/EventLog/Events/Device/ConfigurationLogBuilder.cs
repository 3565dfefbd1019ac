/*
 * Builds configuration start, completion and cancel records carrying caller-supplied details text.
 * It also offers a helper that renders a sequence of drawer heights as one labeled string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events.Device
{
    public static class ConfigurationLogBuilder
    {
        public static WcfEventLog Started(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.ConfigurationStarted, eventTime, details);
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.ConfigurationCompleted, eventTime, details);
        }

        public static WcfEventLog Canceled(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.ConfigurationCanceled, eventTime, details);
        }

        /// <summary>
        /// Null input yields null rather than a label. Otherwise the heights are joined with ", ",
        /// so {100, 120} gives the localized DrawerHeights label plus ": 100, 120", and an empty
        /// sequence gives the label and ": " alone.
        /// </summary>
        public static string GetDrawerHeightsDataString(IEnumerable<int> drawerHeights)
        {
            if (drawerHeights == null)
            {
                return null;
            }
            return GUIStrings.DrawerHeights + ": " + string.Join(", ", drawerHeights);
        }
    }
}
