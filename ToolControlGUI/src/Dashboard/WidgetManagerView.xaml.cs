using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Code-behind for the Widget Manager view.
    /// </summary>
    public partial class WidgetManagerView : UserControl
    {
        public WidgetManagerView()
        {
            // Loads the compiled XAML layout; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
