/*
 * Narrows the field choices shown for one spreadsheet column. Fields already assigned to other
 * columns are removed, while the column's own assignment stays selectable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Shared.Importers
{
    public class HeaderChoicesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
            {
                return DependencyProperty.UnsetValue;
            }

            List<NameId> allChoices = values[0] as List<NameId>;
            NameId[] assigned = values[1] as NameId[];
            int columnIdx = (int)values[2];

            // A negative column index or a missing list returns all choices unfiltered.
            if (columnIdx < 0 || allChoices == null || assigned == null)
            {
                return allChoices;
            }

            // For example, choices A, B, C with assignments [A, null, B] and column 0 give A and
            // C.
            return allChoices.Where(c => !assigned.Contains(c) || assigned[columnIdx] == c).ToList();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
