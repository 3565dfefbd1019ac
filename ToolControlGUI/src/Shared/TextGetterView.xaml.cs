/*
 * Once the text box has loaded, gives it logical and keyboard focus and selects any existing text,
 * so that typing replaces an initial value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for TextGetterView.xaml
    /// </summary>
    public partial class TextGetterView : UserControl
    {
        public TextGetterView() => this.InitializeComponent();

        private void EnteredTextName_Loaded(object sender, RoutedEventArgs e)
        {
            this.EnteredTextName.Focus();
            Keyboard.Focus(this.EnteredTextName);
            // Places the caret at the start first; with empty text, selection stays empty.
            this.EnteredTextName.Select(0, 0);
            if (this.EnteredTextName.Text.Length > 0)
            {
                this.EnteredTextName.SelectAll();
            }
        }
    }
}
