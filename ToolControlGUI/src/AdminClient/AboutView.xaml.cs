using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Code-behind only; the displayed content comes from the bound AboutVM.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
