/*
 * Code-behind for the tool quantity monitor overlay view; it only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Shared;
namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    /// <summary>
    /// Interaction logic for ToolQuantityMonitorOverlayView.xaml
    /// </summary>
    public partial class ToolQuantityMonitorOverlayView : UserControl
    {
        public ToolQuantityMonitorOverlayView()
        {
            InitializeComponent();
        }
    }
}
