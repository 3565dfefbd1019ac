/*
 * Code-behind for the master tool main editor view; it only builds the control from its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Interaction logic for MasterToolMainEditorView.xaml
    /// </summary>
    public partial class MasterToolMainEditorView : UserControl
    {
        public MasterToolMainEditorView()
        {
            InitializeComponent();
        }
    }
}
