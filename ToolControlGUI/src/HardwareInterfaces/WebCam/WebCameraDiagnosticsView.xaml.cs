/*
 * Code-behind for the camera diagnostics view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public partial class WebCameraDiagnosticsView : UserControl
    {
        public WebCameraDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
