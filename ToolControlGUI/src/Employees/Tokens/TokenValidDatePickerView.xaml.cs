/*
 * Code-behind for the token validity date picker view; it only calls InitializeComponent to load
 * the XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Tokens
{
    /// <summary>
    /// Interaction logic for TokenValidDatePickerView.xaml
    /// </summary>
    public partial class TokenValidDatePickerView : UserControl
    {
        public TokenValidDatePickerView()
        {
            InitializeComponent();
        }
    }
}
