/*
 * Code-behind for the clear-status prompt, whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus
{
    public partial class ClearStatusAtReturnPromptView : UserControl
    {
        public ClearStatusAtReturnPromptView()
        {
            InitializeComponent();
        }
    }
}
