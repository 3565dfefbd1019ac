/*
 * Code-behind for a WPF user control whose constructor loads the markup-defined visual tree
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.LockDiagnostics;

/// <summary>
/// Interaction logic for LockDiagnosticsView.xaml
/// </summary>
public partial class LockDiagnosticsView : UserControl
{
    public LockDiagnosticsView()
    {
        InitializeComponent();
    }

    private void PlusMinusControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
}
