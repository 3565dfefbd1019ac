using System.Windows.Controls;

namespace ToolControlGUI.Reports.ToolState
{
    /// <summary>
    /// Code-behind for the Tool Inventory States report view.
    /// </summary>
    public partial class ToolInventoryStatesView : UserControl
    {
        public ToolInventoryStatesView()
        {
            // Loads the compiled layout; named controls are unset before this call returns.
            InitializeComponent();
        }
    }
}
