/*
 * Code-behind for the tool quantity monitor editor view; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    /// <summary>
    /// Interaction logic for ToolQuantityMonitorEditorView.xaml
    /// </summary>
    public partial class ToolQuantityMonitorEditorView : UserControl
    {
        public ToolQuantityMonitorEditorView()
        {
            InitializeComponent();
        }
    }
}
