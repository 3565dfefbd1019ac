/*
 * Code-behind for a WPF user control with no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public partial class CalibrationTestView : UserControl
    {
        public CalibrationTestView()
        {
            InitializeComponent();
        }
    }
}
