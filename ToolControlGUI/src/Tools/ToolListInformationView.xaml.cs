/*
 * Code-behind for the tool list overlay view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools;

public partial class ToolListInformationView : UserControl
{
    public ToolListInformationView()
    {
        InitializeComponent();
    }
}
