/*
 * Pages a collection of SelectableScreenObject for a multi-binding: values[0] is the collection,
 * values[1] the number of items to skip and values[2] the page size. A bad binding yields
 * UnsetValue. A null or differently typed collection yields a new empty one. A collection that
 * fits in one page is returned as the same instance, and any other collection is copied into a new
 * collection holding one page. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem;

namespace ToolControlGUI.Shared.SelectorLists
{
    public class LimitedChoiceConverter_SelectableScreenObject : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
            {
                return DependencyProperty.UnsetValue;
            }

            ObservableCollectionRange<SelectableScreenObject> items = values[0] as ObservableCollectionRange<SelectableScreenObject>;
            // These are unboxing casts, so values[1] and values[2] must be boxed ints or an
            // InvalidCastException is thrown.
            int skip = (int) values[1];
            int take = (int) values[2];


            if (items == null)
            {
                return new ObservableCollectionRange<SelectableScreenObject>();
            }

            int count = items.Count;
            // Skip is ignored when everything fits. For example, 5 items with take 6 and skip 6
            // still return all 5.
            if (count <= take)
            {
                return items;
            }

            // For example, 10 items with skip 6 and take 6 give items 7 to 10. A skip past the end
            // gives an empty collection.
            return new ObservableCollectionRange<SelectableScreenObject>(items.Skip(skip).Take(take).ToList());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
