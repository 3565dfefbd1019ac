/*
 * Start begins the work, StatusUpdated reports progress as text, and Finished signals completion.
 */
using System;

namespace ToolControlGUI.Shared
{
    public interface IStatusOverlayProvider
    {
        event Action<string> StatusUpdated;
        event Action Finished;

        void Start();
    }
}
