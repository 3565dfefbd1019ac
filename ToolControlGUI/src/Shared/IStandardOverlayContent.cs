using System;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Content shown in a standard overlay; disposing it should also detach UpdateInfoRequested
    /// handlers.
    /// </summary>
    public interface IStandardOverlayContent : IDisposable
    {
        bool CanFinish { get; }
        /// <summary>
        /// Returns whether the finish went through, so the container knows whether to close.
        /// </summary>
        bool FinishRequest();

        bool CanCancel { get; }
        /// <summary>
        /// Returns whether the cancel was accepted, letting content refuse to close.
        /// </summary>
        bool CancelRequest();

        /// <summary>
        /// Situations where the content needs to trigger the container to refresh UI
        /// </summary>
        /// <remarks>Need to be sure if we add to this delegate list
        /// to remove it from the list or results in a memory leak</remarks>
        event Action UpdateInfoRequested;
    }
}
