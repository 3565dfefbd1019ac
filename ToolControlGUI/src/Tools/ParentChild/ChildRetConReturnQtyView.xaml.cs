/*
 * Code-behind for a return-quantity control whose text box writes its single binding back to the
 * source when Return is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.Tools.ParentChild {
    public partial class ChildRetConReturnQtyView : UserControl {
        public ChildRetConReturnQtyView () {
            InitializeComponent();
        }

        /// <summary>
        /// Return commits the typed text without moving focus. Other keys pass through. The ?.
        /// ignores senders that have no binding on Text.
        /// </summary>
        private void OnPreviewKeyDownUpdateSourceIfEnter (object sender, KeyEventArgs e) {
            if (e.Key == Key.Return)
                BindingOperations.GetBindingExpression(sender as UIElement, TextBox.TextProperty)?.UpdateSource();
        }
    }
}
