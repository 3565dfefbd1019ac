using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using ToolControlSystem.Enums;

namespace ToolControlGUI
{
    /// <summary>
    /// Turns a language of the screens into the XmlLanguage a view's Language takes, so the view
    /// formats numbers and dates in that language.
    /// </summary>
    public class LanguageConverter : IValueConverter
    {
        public static LanguageConverter Instance { get; } = new LanguageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return XmlLanguage.GetLanguage(((Languages)value).ToCultureString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
