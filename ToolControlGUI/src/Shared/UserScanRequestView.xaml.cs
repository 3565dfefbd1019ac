using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for UserScanRequestView.xaml
    /// </summary>
    public partial class UserScanRequestView : UserControl
    {
        public UserScanRequestView()
        {
            InitializeComponent();
        }
    }
}
