using System.Windows.Controls;

namespace ToolControlGUI.Tools.Pockets
{
    /// <summary>
    /// Interaction logic for ToleranceEditView.xaml
    /// </summary>
    public partial class ToleranceEditView : UserControl
    {
        /// <summary>
        /// No code-behind logic; the view binds to ToleranceEditVM.
        /// </summary>
        public ToleranceEditView()
        {
            InitializeComponent();
        }
    }
}
