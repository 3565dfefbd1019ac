/*
 * Code-behind that loads the XAML layout for the foam-file confirmation overlay.
 */
namespace ToolControlGUI.Shared.Devices;

public partial class FoamFileConfirmView
{
    public FoamFileConfirmView()
    {
        InitializeComponent();
    }
}
