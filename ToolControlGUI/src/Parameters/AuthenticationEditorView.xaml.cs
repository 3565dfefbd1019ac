/*
 * Code-behind for the authentication editor view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// Interaction logic for AuthenticationEditorView.xaml
    /// </summary>
    public partial class AuthenticationEditorView : UserControl
    {
        public AuthenticationEditorView()
        {
            InitializeComponent();
        }
    }
}
