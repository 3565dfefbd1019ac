using System.Windows.Controls;

namespace ToolControlGUI.Reports.ToolState
{
    /// <summary>
    /// Code-behind for the Tool Status States report view.
    /// </summary>
    public partial class ToolStatusStatesView : UserControl
    {
        public ToolStatusStatesView()
        {
            // Loads the compiled XAML; named elements are null until it has run.
            InitializeComponent();
        }
    }
}
