/*
 * Code-behind for the custom report selector view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Reports.Tool_State
{
    /// <summary>
    /// Interaction logic for CustomReportsSelectorView.xaml
    /// </summary>
    public partial class CustomReportsSelectorView : UserControl
    {
        public CustomReportsSelectorView()
        {
            InitializeComponent();
        }
    }
}
