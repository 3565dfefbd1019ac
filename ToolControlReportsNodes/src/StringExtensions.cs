/*
 * Adds a Contains taking a StringComparison; a null source yields false.
 */
using System;

namespace ToolControlReports.Nodes
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck,
            StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
