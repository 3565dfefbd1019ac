/*
 * Code-behind for the toolbox audit view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for ToolboxAuditView.xaml
    /// </summary>
    public partial class ToolboxAuditView : UserControl
    {
        public ToolboxAuditView()
        {
            InitializeComponent();
        }
    }
}
