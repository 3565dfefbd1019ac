/*
 * Code-behind for the tool status list view, which only loads its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.InProcess
{
    /// <summary>
    /// Interaction logic for ToolStatusAssignToListView.xaml
    /// </summary>
    public partial class ToolStatusAssignToListView : UserControl
    {
        public ToolStatusAssignToListView()
        {
            InitializeComponent();
        }
    }
}
