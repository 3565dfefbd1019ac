/*
 * Code-behind for the lock failure dialog view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls 
{
    /// <summary>
    /// Interaction logic for LockFailDialogView.xaml
    /// </summary>
    public partial class LockFailDialogView : UserControl
    {
        public LockFailDialogView()
        {
            InitializeComponent();
        }
    }
}
