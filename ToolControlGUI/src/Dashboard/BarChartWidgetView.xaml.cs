using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Interaction logic for BarChartWidgetView.xaml
    /// </summary>
    public partial class BarChartWidgetView : UserControl
    {
        /// <summary>
        /// Code-behind only; behaviour comes from the bound widget view model's ChartList and
        /// TitleText.
        /// </summary>
        public BarChartWidgetView()
        {
            InitializeComponent();
        }
    }
}
