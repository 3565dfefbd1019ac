/*
 * Shows bound content only for a positive tag value: a boxed int above zero gives Visible, while
 * null, zero or a negative number gives Collapsed. A value that is not a boxed int makes the cast
 * throw, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace ToolControlGUI.Tools
{
    public class TagValueToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if ((int) value > 0)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
