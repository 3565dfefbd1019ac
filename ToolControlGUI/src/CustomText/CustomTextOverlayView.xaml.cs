/*
 * Code-behind that, once the control has loaded, moves keyboard focus to the display name box when
 * no name has been entered and the localized option is unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.CustomText
{
    public partial class CustomTextOverlayView : UserControl
    {
        public CustomTextOverlayView()
        {
            InitializeComponent();
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Comparing with false means an indeterminate (null) checkbox does not trigger the
            // focus move.
            if (IsLocalizedCheckBox.IsChecked == false && string.IsNullOrEmpty(DisplayNameTextBox.Text))
            {
                Keyboard.Focus(DisplayNameTextBox);
            }
        }
    }
}
