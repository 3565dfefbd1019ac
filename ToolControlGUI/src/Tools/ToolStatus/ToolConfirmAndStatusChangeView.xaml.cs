/*
 * Code-behind for the tool confirm and status change view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus
{
    public partial class ToolConfirmAndStatusChangeView : UserControl
    {
        public ToolConfirmAndStatusChangeView()
        {
            InitializeComponent();
        }
    }
}
