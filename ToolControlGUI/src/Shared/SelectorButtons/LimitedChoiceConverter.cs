/*
 * Cuts one page out of an item list for display. The values are expected in this order: items,
 * start offset, rows, columns. The whole collection is returned when it fits on one page, and
 * otherwise a new collection holding just the slice. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorButtons
{
    // This multiconverter forms a PAGE from a (potentially large enumerable)
    public class LimitedChoiceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
            {
                return DependencyProperty.UnsetValue;
            }

            // extract the items
            var AllItems = values[0] as ObservableCollectionRange<IScreenObject>;
            // These values are unboxed directly as int. If values[0] is not that collection type,
            // AllItems is null and the Count check throws.
            var StartOffset = (int)values[1];
            var NumRows = (int)values[2];
            var NumCols = (int)values[3];

            var Count = NumRows * NumCols;

            // check for no paging needed
            if (AllItems.Count <= Count)
            {
                return AllItems;
            }

            // base UI list 
            return new ObservableCollectionRange<IScreenObject>(AllItems.Skip(StartOffset).Take(Count).ToList());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
