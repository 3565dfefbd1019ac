using System;

namespace Common
{
    public static class DateTimeTrimmer
    {
        /// <summary>
        /// Drops the fraction of a second, keeping the kind, so a time stored where only whole
        /// seconds are kept compares equal to the value it was made from.
        /// </summary>
        public static DateTime TrimToSeconds(DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
        }
    }
}
