using System.Windows.Controls;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// Interaction logic for ToolSingleSelectView.xaml
    /// </summary>
    public partial class ToolSingleSelectView : UserControl
    {
        /// <summary>
        /// Single-select picker view; it only loads its markup.
        /// </summary>
        public ToolSingleSelectView()
        {
            InitializeComponent();
        }

    }
}
