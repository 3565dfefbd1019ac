/*
 * Code-behind for the screen manager overlay view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    public partial class ScreenManagerOverlayView : UserControl
    {
        public ScreenManagerOverlayView()
        {
            InitializeComponent();
        }
    }
}
