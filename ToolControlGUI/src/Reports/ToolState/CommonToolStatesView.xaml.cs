/*
 * Code-behind for the tool-state report view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Reports.ToolState
{
    /// <summary>
    /// Interaction logic for CommonToolStatesView.xaml
    /// </summary>
    public partial class CommonToolStatesView : UserControl
    {
        public CommonToolStatesView()
        {
            InitializeComponent();
        }
    }
}
