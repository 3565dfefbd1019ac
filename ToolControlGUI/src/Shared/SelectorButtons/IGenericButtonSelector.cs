/*
 * Extends the standard device overlay with a prompt and a grid of selectable screen objects, with
 * commands to select, go up or go home.
 */
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using System.Windows.Input;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public interface IGenericButtonSelector : IStandardDeviceOverlay
    {
        string PromptText { get; }
        ObservableCollectionRange<IScreenObject> Choices { get; }
        ICommand SelectCommand { get; }
        ICommand UpCommand { get; }
        ICommand HomeCommand { get; }
        string OverrideChoicesText { get; }
        string ErrorDisplayMessage { get; }
        /// <summary>
        /// Row and column counts give the layout of the grid of choice buttons.
        /// </summary>
        int NumButtonRows { get; }
        int NumButtonCols { get; }
    }
}
