/*
 * WPF user control that only builds its XAML-declared content.
 */
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class SubMenuView : UserControl
    {
        public SubMenuView()
        {
            // Without this call, no markup-defined elements are created.
            InitializeComponent();
        }
    }
}
