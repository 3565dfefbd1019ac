/*
 * Code-behind for the master tool info editor view. It builds the XAML-defined control and marks
 * Return key presses as handled during preview, so they never reach the focused control.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Interaction logic for MasterToolInfoEditorView.xaml
    /// </summary>
    public partial class MasterToolInfoEditorView : UserControl
    {
        public MasterToolInfoEditorView()
        {
            InitializeComponent();
        }

        private void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

    }
}
