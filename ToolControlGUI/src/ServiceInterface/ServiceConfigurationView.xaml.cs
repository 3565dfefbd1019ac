/*
 * Code-behind for the service configuration view; it only loads the layout defined in XAML and
 * holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.ServiceInterface
{
    /// <summary>
    /// Interaction logic for ServiceConfigurationView.xaml
    /// </summary>
    public partial class ServiceConfigurationView : UserControl
    {
        public ServiceConfigurationView()
        {
            InitializeComponent();
        }
    }
}
