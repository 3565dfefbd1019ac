/*
 * Code-behind for a quantity-entry control whose text box writes its multi-binding back to the
 * source when Return is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.Tools.ParentChild {
    public partial class ChildConsumableQuantityView : UserControl {
        public ChildConsumableQuantityView () {
            InitializeComponent();
        }

        /// <summary>
        /// Return pushes the typed text to the source without leaving the field. Other keys pass
        /// through. The ?. skips senders that have no multi-binding on Text.
        /// </summary>
        private void OnPreviewKeyDownUpdateSourceIfEnter (object sender, KeyEventArgs e) {
            if (e.Key == Key.Return)
                BindingOperations.GetMultiBindingExpression(sender as UIElement, TextBox.TextProperty)?.UpdateSource();
        }
    }
}
