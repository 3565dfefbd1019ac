/*
 * Code-behind for the license view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Licensing
{
    public partial class LicenseInfoView : UserControl
    {
        public LicenseInfoView()
        {
            InitializeComponent();
        }
    }
}
