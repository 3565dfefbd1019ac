/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class DrawerTrainingView : UserControl
    {
        public DrawerTrainingView()
        {
            InitializeComponent();
        }
    }
}
