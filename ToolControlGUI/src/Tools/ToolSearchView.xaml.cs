using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolSearchView.xaml
    /// </summary>
    public partial class ToolSearchView : UserControl
    {
        public ToolSearchView()
        {
            InitializeComponent();
        }
    }
}
