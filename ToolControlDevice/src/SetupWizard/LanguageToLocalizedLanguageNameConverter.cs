/*
 * WPF one-way converter that turns a Languages value into that language's name as written in its
 * own culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.Enums;

namespace ToolControlDevice.SetupWizard
{
    public class LanguageToLocalizedLanguageNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A bad binding value or null yields DependencyProperty.UnsetValue, which makes WPF
            // use the binding's fallback instead of showing a name.
            if (ConverterUtils.ValueHasBadBinding(value) || value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            var language = (ToolControlSystem.Enums.Languages)value;
            // The target culture comes from the language itself, not from the culture argument, so
            // each entry in a list is named in its own language rather than the current GUI
            // language.
            var cultureInfo = new CultureInfo(language.ToCultureString());
            var languagesConverter = TypeDescriptor.GetConverter(typeof(ToolControlSystem.Enums.Languages));
            // If TypeDescriptor supplies no converter, the plain enum member name is returned.
            return languagesConverter != null
                       ? languagesConverter.ConvertToString(null, cultureInfo, value)
                       : language.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported; any binding using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
