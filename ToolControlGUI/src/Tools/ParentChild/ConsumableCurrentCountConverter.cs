/*
 * A multi-value converter that displays a consumable's current count as the tool quantity minus
 * the issued adjustment, and turns an edited count back into that adjustment. Convert stores the
 * tool instance in a field that ConvertBack later writes to. ConvertBack therefore always acts on
 * the instance from the most recent Convert call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlGUI.Tools.ParentChild {
    public class ConsumableCurrentCountConverter : IMultiValueConverter {
        private ToolInstanceDisplay mInstance;
        public object Convert (object[] values, Type targetType, object parameter, CultureInfo culture) {

            if (ConverterUtils.ValueHasBadBinding(values[0]))
                return string.Empty;

            mInstance = (ToolInstanceDisplay)values[0];

            // Without a usable adjustment, the tool's available quantity is shown instead of a
            // computed difference.
            if (ConverterUtils.ValueHasBadBinding(values[1])) // quantity adjustment is bad binding, display the current tool's quantity
                return mInstance.Tool.QuantityAvailable.ToString();

            var adjustedQuantity = (decimal)values[1];
            // For example, quantity 10 with adjustment 3 displays "7".
            return (mInstance.Tool.ToolInfo.Quantity - adjustedQuantity).ToString();
        }

        public object[] ConvertBack (object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            if (decimal.TryParse((string)value, out var quantityValue)) {
                // An issued tool is created first so that the adjustment has somewhere to be
                // stored.
                if (mInstance.Tool.IssuedTool == null)
                    mInstance.CreateIssuedTool();

                // For example, typing 7 when the quantity is 10 gives an adjustment of 3. The
                // first binding is left untouched and only the adjustment is sent back.
                mInstance.Tool.AdjustedIssuedQuantity = mInstance.Tool.ToolInfo.Quantity - quantityValue;

                return new object[] { Binding.DoNothing, mInstance.Tool.AdjustedIssuedQuantity };
            }
            // Text that does not parse leaves both sources unchanged.
            return new object[] { Binding.DoNothing, Binding.DoNothing };
        }

    }
}
