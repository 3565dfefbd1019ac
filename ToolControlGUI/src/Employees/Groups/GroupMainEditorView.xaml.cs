using System.Windows.Controls;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Interaction logic for GroupMainEditorView.xaml
    /// </summary>
    public partial class GroupMainEditorView : UserControl
    {
        /// <summary>
        /// Layout lives in the XAML; no code-behind logic.
        /// </summary>
        public GroupMainEditorView()
        {
            InitializeComponent();
        }
    }
}
