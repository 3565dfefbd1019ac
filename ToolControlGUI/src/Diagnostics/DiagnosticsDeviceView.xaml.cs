/*
 * Code-behind for the diagnostics device view; it only loads the XAML-defined control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsDeviceView.xaml
    /// </summary>
    public partial class DiagnosticsDeviceView : UserControl
    {
        public DiagnosticsDeviceView()
        {
            InitializeComponent();
        }
    }
}
