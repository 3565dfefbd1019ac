using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// Interaction logic for ProfilePermissionsEditorView.xaml
    /// </summary>
    public partial class ProfilePermissionsEditorView : UserControl
    {
        public ProfilePermissionsEditorView()
        {
            InitializeComponent();
        }
        #region DataGrid event handeling
        private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The event is marked handled so that pressing Enter does not add new rows to the
            // grid.
            if (e.Key == Key.Return) // marcar el evento como handled para que al tocar intro, no aparezcan nuevas filas
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
