using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// True shows the element, anything else collapses it.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool visible && visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
