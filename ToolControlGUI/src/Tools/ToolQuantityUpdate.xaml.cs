/*
 * Code-behind for the quantity overlay. Each key release recomputes the view model's
 * NewTotalQuantity, and Return asks it to finish. On load the box is focused with its text
 * selected, so typing replaces the text.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ToolControlGUI.Tools;

public partial class ToolQuantityUpdate : UserControl
{
    public ToolQuantityUpdate()
    {
        InitializeComponent();
    }

    private void QuantityToUpdate_KeyUp(object sender, KeyEventArgs e)
    {
        // The DataContext must be a ToolQuantityUpdateOverlayVM, or this cast throws.
        var vm = (ToolQuantityUpdateOverlayVM)DataContext;
        // With current 10 and a typed 3, reloading gives 13 and scrapping gives 7. Text that is
        // not a number, or is not above zero, resets the total to current, which keeps finishing
        // disabled.
        if (decimal.TryParse(QuantityToUpdate.Text, out var delta) && delta > 0)
        {
            vm.NewTotalQuantity = vm.Reloading ? vm.CurrentQuantity + delta : vm.CurrentQuantity - delta;
        }
        else
        {
            vm.NewTotalQuantity = vm.CurrentQuantity;
        }

        if (e.Key == Key.Return)
            vm.ReadyToFinish();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        QuantityToUpdate.Focus();
        Keyboard.Focus(QuantityToUpdate);
        QuantityToUpdate.SelectAll();
    }
}
