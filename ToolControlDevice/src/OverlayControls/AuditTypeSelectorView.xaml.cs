/*
 * WPF user control code-behind whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class AuditTypeSelectorView : UserControl
    {
        public AuditTypeSelectorView()
        {
            InitializeComponent();
        }
    }
}
