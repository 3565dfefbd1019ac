using System.Windows;

namespace AdminClient
{
    /// <summary>
    /// Shows a ServiceSelectorVM as a dialog: true once a service is chosen (Connect or a double
    /// click), false when cancelled.
    /// </summary>
    public partial class ServiceSelectorWindow : Window
    {
        public ServiceSelectorWindow()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as ServiceSelectorVM)?.SelectedOption != null)
            {
                this.DialogResult = true;
            }
        }
    }
}
