/*
 * Gives a progress animation's duration in milliseconds and a callback for when it elapses.
 */
namespace ToolControlGUI.Shared
{
    public interface IProgressBarAnimated
    {
        double MilliSecsToShow { get; }

        void OnElapsed();
    }
}
