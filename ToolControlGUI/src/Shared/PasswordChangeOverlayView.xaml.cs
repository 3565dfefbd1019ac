using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for PasswordChangeOverlayView.xaml
    /// </summary>
    public partial class PasswordChangeOverlayView : UserControl
    {
        public PasswordChangeOverlayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Password boxes don't bind, so their secure text goes to the view model from here.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            ((PasswordChangeOverlayVM)DataContext).Finish(PasswordInput.SecurePassword, PasswordConfirmInput.SecurePassword);
        }
    }
}
