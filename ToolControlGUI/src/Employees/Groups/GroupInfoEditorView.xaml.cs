/*
 * Code-behind for the group info editor view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Interaction logic for GroupInfoEditorView.xaml
    /// </summary>
    public partial class GroupInfoEditorView : UserControl
    {

        public GroupInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
