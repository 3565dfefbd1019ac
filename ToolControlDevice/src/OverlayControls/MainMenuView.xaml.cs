/*
 * Code-behind for the main menu view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Interaction logic for MainMenuView.xaml
    /// </summary>
    public partial class MainMenuView : UserControl
    {
        public MainMenuView()
        {
            InitializeComponent();
        }
    }
}
