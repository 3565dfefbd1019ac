/*
 * Code-behind for the printer editor's WPF view; its only logic is loading the XAML in the
 * constructor.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Printer
{
    /// <summary>
    /// Interaction logic for AdminPrintersEditorView.xaml
    /// </summary>
    public partial class AdminPrintersEditorView : UserControl
    {
        public AdminPrintersEditorView()
        {
            InitializeComponent();
        }
    }
}
