/*
 * Code-behind that only loads this WPF user control's layout, declared in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolAddOverlayViewHiRes.xaml
    /// </summary>
    public partial class ToolAddOverlayViewHiRes : UserControl
    {
        public ToolAddOverlayViewHiRes()
        {
            InitializeComponent();
        }
    }
}
