/*
 * Code-behind for a WPF user control; its only logic is loading the XAML layout in the
 * constructor.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// Interaction logic for ToolDisplayFormattingEditorView.xaml
    /// </summary>
    public partial class ToolDisplayFormattingEditorView : UserControl
    {
        public ToolDisplayFormattingEditorView()
        {
            InitializeComponent();
        }
    }
}
