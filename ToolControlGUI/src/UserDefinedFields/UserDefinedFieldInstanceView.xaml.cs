/*
 * Code-behind for a user-defined field instance. Pressing Return in the decimal text box pushes
 * the typed text into its binding source at once, rather than waiting for the binding's own update
 * trigger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Key = System.Windows.Input.Key;

namespace ToolControlGUI.UserDefinedFields {
    /// <summary>
    /// Interaction logic for UserDefinedFieldInstanceView.xaml
    /// </summary>
    public partial class UserDefinedFieldInstanceView : UserControl {
        public UserDefinedFieldInstanceView() {
            InitializeComponent();
        }

        private void OnDecimalTextKeyUp(object sender, KeyEventArgs e) {
            // Only the Return key commits. Other keys leave the binding to its normal update
            // timing.
            if (e.Key == Key.Return) {
                var textbox = (TextBox) sender;
                var property = TextBox.TextProperty;
                var binding = BindingOperations.GetBindingExpression(textbox, property);
                // A text box with no binding on Text is left alone.
                if (binding != null) {
                    binding.UpdateSource();
                }
            }
        }
    }
}
