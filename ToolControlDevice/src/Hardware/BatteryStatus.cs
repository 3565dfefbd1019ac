/*
 * Holds the battery state carried by BatteryStatusUpdatedEvent.
 */
using ToolControlGUI;

namespace ToolControlDevice.Hardware
{
    public static class BatteryStatus
    {
        public enum BatteryControlStatus
        {
            /// <summary>
            /// Unknown is first, so it is the default value.
            /// </summary>
            Unknown, Normal, Low
        }
    }
}
