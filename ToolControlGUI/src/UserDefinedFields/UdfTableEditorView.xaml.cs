/*
 * Code-behind for the table editor view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.UserDefinedFields
{
    public partial class UdfTableEditorView : UserControl
    {
        public UdfTableEditorView()
        {
            InitializeComponent();
        }
    }
}
