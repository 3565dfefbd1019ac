/*
 * Code-behind for the verification info editor view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Interaction logic for VerificationInfoEditorView.xaml
    /// </summary>
    public partial class VerificationInfoEditorView : UserControl
    {
        public VerificationInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
