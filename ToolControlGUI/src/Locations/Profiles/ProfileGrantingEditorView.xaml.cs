/*
 * Code-behind for the profile granting editor view. It marks Return key presses as handled, so the
 * grid does not act on Enter.
 */
using System.Windows.Controls;
using System.Windows.Input;
namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// Interaction logic for ProfileGrantingEditorView.xaml
    /// </summary>
    public partial class ProfileGrantingEditorView : UserControl
    {
        public ProfileGrantingEditorView()
        {
            InitializeComponent();
        }

        private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handling the preview event stops the matching KeyDown from reaching ordinary
            // handlers, including the grid's own Enter handling.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
    }
}
