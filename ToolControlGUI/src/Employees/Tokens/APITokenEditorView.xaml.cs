/*
 * Code-behind for the API token editor view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Tokens
{
    public partial class ApiTokenEditorView : UserControl
    {
        public ApiTokenEditorView()
        {
            InitializeComponent();
        }
    }
}
