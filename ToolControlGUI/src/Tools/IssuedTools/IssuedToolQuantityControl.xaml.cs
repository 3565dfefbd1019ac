/*
 * Code-behind for a quantity editor. Apart from loading its XAML, it pushes a TextBox's text to
 * its bound source as soon as Enter is pressed.
 */
namespace ToolControlGUI.Tools.IssuedTools
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for IssuedToolQuantityControl.xaml
    /// </summary>
    public partial class IssuedToolQuantityControl : UserControl
    {
        public IssuedToolQuantityControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// On Return, the Text binding's UpdateSource is called so the value reaches the source
        /// straight away, without waiting for the binding's normal update trigger. A sender with no
        /// Text binding is ignored. The event is not marked handled, so the key press still goes on
        /// to other handlers.
        /// </summary>
        private void OnPreviewKeyDownUpdateSourceIfEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var bindingExpression = BindingOperations.GetBindingExpression(sender as UIElement, TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
        }
    }
}
