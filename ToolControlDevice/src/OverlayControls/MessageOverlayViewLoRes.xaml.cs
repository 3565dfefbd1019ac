/*
 * WPF user control code-behind; constructing it builds the visual content declared in its XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class MessageOverlayViewLoRes : UserControl
    {
        public MessageOverlayViewLoRes()
        {
            InitializeComponent();
        }
    }
}
