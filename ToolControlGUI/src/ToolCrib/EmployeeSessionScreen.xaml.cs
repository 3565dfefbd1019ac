/*
 * Code-behind for the session screen: clicking a button whose content is a checkbox flips that
 * checkbox, and the control takes keyboard focus once it has loaded.
 */
using ToolControlSystem.LocalizedText;
using System.Windows.Controls;
using System.Windows;

namespace ToolControlGUI.ToolCrib
{
    public partial class EmployeeSessionScreen : UserControl
    {
        public EmployeeSessionScreen()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var chk = ((Button)sender).Content as CheckBox;
            chk.IsChecked = !chk.IsChecked;
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }
    }
}
