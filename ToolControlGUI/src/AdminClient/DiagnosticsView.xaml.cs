/*
 * Code-behind for the diagnostics view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    public partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
