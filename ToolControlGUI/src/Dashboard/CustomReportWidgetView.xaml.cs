/*
 * Code-behind for the custom report widget's view; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Interaction logic for CustomReportWidgetView.xaml
    /// </summary>
    public partial class CustomReportWidgetView : UserControl
    {
        public CustomReportWidgetView()
        {
            InitializeComponent();
        }
    }
}
