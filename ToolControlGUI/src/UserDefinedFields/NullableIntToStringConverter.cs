/*
 * Binding converter for an optional integer shown in a text box. The value passes through
 * unchanged on display. Edited text is parsed back into an int, and anything unparsable becomes
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ToolControlGUI.UserDefinedFields
{
    public class NullableIntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int parsed;
            // For example, "42" gives 42, while "", "4.2" or a non-string value give null, so
            // clearing the box stores no value.
            if (Int32.TryParse(value as string, out parsed))
            {
                return parsed;
            }
            return null;
        }
    }
}
