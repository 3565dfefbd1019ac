/*
 * Formats a label from the system identifier, or a non-null override, plus fixed text and the
 * current UTC time in invariant M/d/yyyy H:mm form, with seconds appended unless includeSeconds is
 * false.
 */
using System;
using System.Globalization;
using ToolControlGUI.Shared;

namespace ToolControlGUI
{
    public static class IDisplayManagerInfoExtensions
    {
        public static string IdAndTimeStamp(this IDisplayManagerInfo info, bool includeSeconds = true, string systemIdentifierOverride = null)
        {
            string now;
            if (!includeSeconds)
            {
                now = DateTime.UtcNow.ToString("M/d/yyyy H:mm", CultureInfo.InvariantCulture);
            }
            else
            {
                now = DateTime.UtcNow.ToString("M/d/yyyy H:mm:ss", CultureInfo.InvariantCulture);
            }

            return $"{systemIdentifierOverride ?? info.SystemIdentifier}  sw:9.8.4.1116  {now} (UTC)";
        }
    }
}
