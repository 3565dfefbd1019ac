/*
 * Converts between DateTime and Unix epoch seconds. ToEpoch treats an Unspecified Kind as local
 * time, and FromEpochToDateTime returns a UTC value.
 */
using System;

namespace ToolControlSystem
{
    public static class DateTimeExtensions
    {
        public static long ToEpoch(this DateTime theDate)
        {
            return new DateTimeOffset(theDate).ToUnixTimeSeconds();
        }

        public static DateTime FromEpochToDateTime(this long epoch)
        {
            return DateTimeOffset.FromUnixTimeSeconds(epoch).UtcDateTime;
        }
    }
}
