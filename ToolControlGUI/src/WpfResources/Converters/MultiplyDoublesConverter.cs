/*
 * One-way multi-value converter that returns the product of its first two bound values, or
 * UnsetValue when any binding is unresolved.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    public class MultiplyDoublesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
                return DependencyProperty.UnsetValue;
            // Both values must be boxed doubles and there must be at least two of them; any extra
            // values are ignored.
            return (double)values[0] * (double)values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
