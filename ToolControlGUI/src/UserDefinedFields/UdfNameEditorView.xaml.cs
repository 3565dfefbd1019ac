/*
 * Code-behind for the name editor view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.UserDefinedFields
{
    public partial class UdfNameEditorView : UserControl
    {
        public UdfNameEditorView()
        {
            InitializeComponent();
        }
    }
}
