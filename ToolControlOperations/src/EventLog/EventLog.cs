/*
 * Shared constants and helpers that format the text of an event log record's data field: joining
 * old and new values with a separator, adding labels in parentheses and capping length.
 */
using System;

namespace ToolControlOperations.EventLog
{
    public static class EventLog
    {
        public static readonly string CHANGE_SYMBOL = " -> ";
        public static readonly string EMPTY_SYMBOL = "{}";
        public static readonly int ROOT_LOCATION_ID = 1;
        public static readonly int DATA_MAX_LENGTH = 550;

        public static string FormatDataFieldForChange(string oldValue, string newValue)
        {
            return oldValue + CHANGE_SYMBOL + newValue;
        }

        public static string FormatDataFieldForChangeWithLabel(string label, string oldValue, string newValue)
        {
            return oldValue + CHANGE_SYMBOL + newValue + " (" + label + ")";
        }

        public static string FormatDataFieldForDateOnlyChangeWithLabel(string label, DateTime? oldValue, DateTime? newValue)
        {
            // The d specifier uses the current culture's short date pattern, and a null date
            // formats as empty text, leaving only the separator on that side.
            return String.Format("{0:d}{1}{2:d} ({3})", oldValue,CHANGE_SYMBOL,newValue, label);
        }

        public static string FormatDataFieldForNameWithLabel(string label, string name)
        {
            return name + " (" + label + ")";
        }

        /// <summary>
        /// Null or empty input comes back unchanged, and longer text keeps only its first
        /// DATA_MAX_LENGTH characters.
        /// </summary>
        public static string TruncateForDataField(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Length <= DATA_MAX_LENGTH ? value : value.Substring(0, DATA_MAX_LENGTH);
        }

    }
}
