using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// True when the first value is true and every other value is false.
    /// </summary>
    public class OnlyFirstIsTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values) || values.Length == 0)
                return DependencyProperty.UnsetValue;
            return values[0] is bool first && first && values.Skip(1).All(v => !(v is bool other && other));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
