using System.Windows.Input;
using System.Windows.Media;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Used for displaying a hyperlink
    /// used by the QR button
    /// </summary>
    public interface IGenericUserFunction
    {
        /// <summary>
        /// Caption and sub text are shown on the button, drawn over BackgroundBrush.
        /// </summary>
        string Caption { get; }
        string SubText { get; }
        Brush BackgroundBrush { get; }
        ICommand SpecialCommand { get; }
    }
}
