/*
 * Code-behind for the session tool change view, handling text box focus and Enter key behavior.
 * The text boxes select all their text on focus, after Enter and after a binding update, so the
 * next input replaces the old value instead of being appended to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;

namespace ToolControlGUI.ToolCrib
{
    public partial class SessionToolChangeView : UserControl
    {
        public SessionToolChangeView()
        {
            InitializeComponent();
        }

        private void TextGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.SelectAll();
            }
        }

        /// <summary>
        /// Enter pushes the text to the bound source explicitly, whatever update trigger the
        /// binding uses, and then reselects the text.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is TextBox tb)
                {
                    BindingExpression expression = tb.GetBindingExpression(TextBox.TextProperty);
                    expression.UpdateSource();
                    tb.SelectAll();
                }
            }
        }

        /// <summary>
        /// Runs when a bound value updates the text box, so new content arrives already selected.
        /// </summary>
        private void TextBoxTargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.SelectAll();
            }
        }
    }
}
