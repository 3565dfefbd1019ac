/*
 * Holds the code-behind for the drawer selector view and a multi-value converter that scales a
 * drawer's unit count into a display height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    public partial class DrawerConfigurationSelectorView : UserControl
    {
        public DrawerConfigurationSelectorView()
        {
            InitializeComponent();
        }
    }

    public class DrawerHeightConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values are max height | num units | drawer height
            if (ToolControlGUI.WpfResources.Converters.ConverterUtils.ArrayHasBadBinding(values))
            {
                return 0.0;
            }
            // Zero units would divide by zero, so the height is returned as 0.
            if ((int)values[1] == 0)
                return 0.0;
            // Unboxing casts need values of exactly double, int and int, or they throw.
            double maxHeight = (double)values[0];
            int numUnits = (int)values[1];
            int drawerHeight = (int)values[2];
            // Two per unit is taken off the maximum height before it is scaled by the drawer's
            // share, e.g. max 400, 10 units, drawer 3 gives (400 - 20) * 0.3 = 114.
            return (maxHeight - 2 * numUnits) * ((double)drawerHeight / (double)numUnits);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
