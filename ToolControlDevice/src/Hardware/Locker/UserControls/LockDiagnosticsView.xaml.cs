/*
 * Code-behind for the lock diagnostics view; it only loads the layout declared in its XAML, so
 * what it shows depends on the DataContext its host assigns.
 */
using System.Windows;
using System.Windows.Controls;

using Common;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// Interaction logic for LockDiagnosticsView.xaml
    /// </summary>
    public partial class LockDiagnosticsView : UserControl
    {
        public LockDiagnosticsView()
        {
            // Builds the controls declared in the XAML, so it must run before any of them are
            // touched.
            InitializeComponent();
        }
    }
}
