/*
 * Code-behind for the hardware initializer overlay; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class HardwareInitializerOverlayView : UserControl
    {
        public HardwareInitializerOverlayView()
        {
            InitializeComponent();
        }
    }
}
