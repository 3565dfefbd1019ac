/*
 * Code-behind for the delivery employee selection view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class ToolDeliveryEmployeeSelectOverlayView : UserControl
    {
        public ToolDeliveryEmployeeSelectOverlayView()
        {
            InitializeComponent();
        }
    }
}
