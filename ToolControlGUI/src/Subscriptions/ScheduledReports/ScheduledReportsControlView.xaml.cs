/*
 * Code-behind for the scheduled-reports control; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    /// <summary>
    /// Interaction logic for ScheduledReportsControlView.xaml
    /// </summary>
    public partial class ScheduledReportsControlView : UserControl
    {
        public ScheduledReportsControlView()
        {
            InitializeComponent();
        }
    }
}
