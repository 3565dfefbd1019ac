using System.Windows.Controls;

namespace ToolControlGUI.Reports.ToolState
{
    /// <summary>
    /// Code-behind for the Tool Issued States report view.
    /// </summary>
    public partial class ToolIssuedStatesView : UserControl
    {
        public ToolIssuedStatesView()
        {
            // Builds the XAML layout; code using named elements must follow this call.
            InitializeComponent();
        }
    }
}
