/*
 * Code-behind for a tool info panel whose data context is expected to be a ToolChangeVM. It stops
 * the Enter key in the controls that use the preview handler, and flags the selected tool's info
 * as changed once the quantity text parses to a number different from the stored quantity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using VerificationRequest = ToolControlGUI.Tools.Verifications.VerificationRequest;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolInfoControl.xaml
    /// </summary>
    public partial class ToolInfoControl : UserControl
    {
        public ToolInfoControl()
        {
            InitializeComponent();
        }

        private void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handling the tunnelling preview event keeps Enter from reaching the control
                // underneath.
                e.Handled = true;
            }
        }

        private void QuantityTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            var toolChangeVM = DataContext as ToolChangeVM;

            decimal quant;
            // The flag is only set while IsChanged is still false; a null selection or unparsable
            // text leaves it alone. For example, with a stored quantity of 5, typing "5.0" parses
            // equal and changes nothing, while "6" sets the flag.
            if (((AbstractToolDisplay)toolChangeVM.SelectedToolDisplay)?.IsChanged == false && decimal.TryParse(QuantityTextBox.Text, out quant) && quant != ((AbstractToolDisplay)toolChangeVM.SelectedToolDisplay).ToolInfo.Quantity)
            {
                toolChangeVM.SelectedToolDisplay.ToolInfoIsChanged = true;
            }
        }
    }
}
