/*
 * Code-behind for the volume adjust view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Description for VolumeAdjustView.
    /// </summary>
    public partial class VolumeAdjustView : UserControl
    {
        public VolumeAdjustView()
        {
            InitializeComponent();
        }
    }
}
