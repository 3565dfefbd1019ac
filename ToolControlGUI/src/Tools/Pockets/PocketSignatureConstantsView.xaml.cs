/*
 * Forwards key presses and focus loss from the constant text boxes to the DataContext when it is
 * an AbstractPocketSignatureConstantsVM; with any other DataContext the events are ignored.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Common;

namespace ToolControlGUI.Tools.Pockets;

public partial class PocketSignatureConstantsView : UserControl
{
    public PocketSignatureConstantsView()
    {
        InitializeComponent();
    }

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (this.DataContext is AbstractPocketSignatureConstantsVM vm)
        {
            vm.KeyPressedInConstant(e.Key);
        }
    }

    private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        if (this.DataContext is AbstractPocketSignatureConstantsVM vm)
        {
            vm.ConstantLostFocus();
        }
    }
}
