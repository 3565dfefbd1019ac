using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// Interaction logic for ToolSelectView.xaml
    /// </summary>
    public partial class ToolSelectView : UserControl
    {
        /// <summary>
        /// Standard multi-select picker view; all behaviour lives in the view model.
        /// </summary>
        public ToolSelectView()
        {
            InitializeComponent();
        }
    }
}
