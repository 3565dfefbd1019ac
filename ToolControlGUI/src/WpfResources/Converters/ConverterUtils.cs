/*
 * Detects the WPF placeholder values a binding yields when it has no usable source, so converters
 * can bail out instead of casting them.
 */
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    public static class ConverterUtils
    {
        /// <summary>
        /// One bad element marks the whole array bad; a null array also counts as bad, while an
        /// empty array counts as good.
        /// </summary>
        public static bool ArrayHasBadBinding(object[] values)
        {
            if (values is null || values == DependencyProperty.UnsetValue)
                return true;
            foreach (var value in values)
            {
                if (value == BindingOperations.DisconnectedSource || value == DependencyProperty.UnsetValue)
                    return true;
            }
            return false;
        }

        public static bool ValueHasBadBinding(object value)
        {
            if (value == BindingOperations.DisconnectedSource || value == DependencyProperty.UnsetValue)
                return true;
            return false;
        }
    }
}
