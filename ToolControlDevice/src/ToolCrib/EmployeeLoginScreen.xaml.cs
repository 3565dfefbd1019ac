using System.Windows.Controls;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// Interaction logic for EmployeeLoginScreen.xaml
    /// </summary>
    public partial class EmployeeLoginScreen : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the control declares no content of its own.
        /// </summary>
        public EmployeeLoginScreen()
        {
            InitializeComponent();
        }
    }
}
