/*
 * Describes a device overlay's instruction text and the commands behind its buttons: finish,
 * cancel, help, QR, diagnostics, settings and advance.
 */
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    public interface IStandardDeviceOverlay
    {
        string UserInstructions { get; }
        ICommand FinishCommand { get; }
        ICommand CancelCommand { get; }
        ICommand HelpCommand { get; }
        ICommand QrCommand { get; }
        ICommand DiagnosticsCommand { get; }
        ICommand SettingsCommand { get; }
        ICommand AdvanceCommand { get; }
    }
}
