using System.Windows.Controls;

namespace ToolControlGUI.Reports.ToolState
{
    /// <summary>
    /// Code-behind for the Maintenance States report view.
    /// </summary>
    public partial class MaintenanceStatesView : UserControl
    {
        public MaintenanceStatesView()
        {
            // Builds the XAML layout; code using named elements belongs after this call.
            InitializeComponent();
        }
    }
}
