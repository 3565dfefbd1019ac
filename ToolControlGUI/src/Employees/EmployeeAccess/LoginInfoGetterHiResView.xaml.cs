/*
 * Code-behind for the high-resolution login form. On load it focuses the user name box if that box
 * is empty, and the password box otherwise. The login button passes the three password boxes to
 * the view model's Finish.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    public partial class LoginInfoGetterHiResView : UserControl
    {
        public LoginInfoGetterHiResView()
        {
            InitializeComponent();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            ((LoginInfoGetterHiResVM)DataContext).Finish(new List<PasswordBox>() { UserPasswordBox, NewPasswordBox, NewPasswordConfirmBox});
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(UserNameInput.Text))
            {
                UserNameInput.Focus();
            }
            else
            {
                UserPasswordBox.Focus();
            }
        }
    }
}
