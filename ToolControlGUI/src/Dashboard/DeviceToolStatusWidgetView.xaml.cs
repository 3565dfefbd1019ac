/*
 * Code-behind for the device tool status widget's view; its constructor just loads the
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Interaction logic for DeviceToolStatusWidgetView.xaml
    /// </summary>
    public partial class DeviceToolStatusWidgetView : UserControl
    {
        public DeviceToolStatusWidgetView()
        {
            InitializeComponent();
        }
    }
}
