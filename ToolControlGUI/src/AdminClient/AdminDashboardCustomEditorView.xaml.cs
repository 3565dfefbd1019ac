/*
 * Code-behind for the custom admin dashboard editor view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    public partial class AdminDashboardCustomEditorView : UserControl
    {
        public AdminDashboardCustomEditorView()
        {
            InitializeComponent();
        }
    }
}
