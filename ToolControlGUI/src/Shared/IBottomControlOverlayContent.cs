using System;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// A content UI for display in the bottom control
    /// </summary>
    public interface IBottomControlOverlayContent
    {
        /// <summary>
        /// Title to display on the overlay
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Command to execute to finish the content's task
        /// </summary>
        /// <remarks>Used to display a Finish button</remarks>
        ICommand FinishCommand { get; }

        /// <summary>
        /// Command to execute on cancel 
        /// </summary>
        /// <remarks>Used to display a Cancel button</remarks>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Let's the window know it's done
        /// </summary>
        /// <remarks>This is used to signal that the form should be closed</remarks>
        event EventHandler Finished;
    }
}
