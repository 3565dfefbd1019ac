/*
 * Code-behind for the report download view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Reports
{
    public partial class ReportDataDownloadView : UserControl
    {
        public ReportDataDownloadView()
        {
            InitializeComponent();
        }
    }
}
