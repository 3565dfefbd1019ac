/*
 * Code-behind for the drawer retrain options view; it only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for DrawerRetrainOptionsSelectView.xaml
    /// </summary>
    public partial class DrawerRetrainOptionsSelectView : UserControl
    {
        public DrawerRetrainOptionsSelectView()
        {
            InitializeComponent();
        }
    }
}
