/*
 * Code-behind for the employee editor view; the constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// Interaction logic for EmployeeMainEditorView.xaml
    /// </summary>
    public partial class EmployeeMainEditorView : UserControl
    {
        public EmployeeMainEditorView()
        {
            InitializeComponent();
        }
    }
}
