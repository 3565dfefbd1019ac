using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolOverlayViewLowRes.xaml
    /// </summary>
    public partial class ToolOverlayViewLowRes : UserControl
    {
        /// <summary>
        /// Holds no logic; all behaviour comes from its XAML and bindings.
        /// </summary>
        public ToolOverlayViewLowRes()
        {
            InitializeComponent();
        }
    }
}
