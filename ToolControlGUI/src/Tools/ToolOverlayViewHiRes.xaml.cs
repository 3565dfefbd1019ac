using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolOverlayViewHiRes.xaml
    /// </summary>
    public partial class ToolOverlayViewHiRes : UserControl
    {
        /// <summary>
        /// Holds no logic; all behaviour comes from its XAML.
        /// </summary>
        public ToolOverlayViewHiRes()
        {
            InitializeComponent();
        }
    }
}
