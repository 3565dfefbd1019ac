/*
 * Code-behind that only loads this WPF user control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class AbstractToolDisplayAcceptancePromptView : UserControl
    {
        public AbstractToolDisplayAcceptancePromptView()
        {
            InitializeComponent();
        }
    }
}
