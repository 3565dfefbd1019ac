using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolLocatorView.xaml
    /// </summary>
    public partial class ToolLocatorView : UserControl
    {
        /// <summary>
        /// Code-behind only; layout and bindings are in XAML.
        /// </summary>
        public ToolLocatorView()
        {
            InitializeComponent();
        }
    }
}
