/*
 * Code-behind for the printer editor control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Printer
{
    /// <summary>
    /// Interaction logic for PrintersEditorView.xaml
    /// </summary>
    public partial class PrintersEditorView : UserControl
    {
        public PrintersEditorView()
        {
            InitializeComponent();
        }
    }
}
