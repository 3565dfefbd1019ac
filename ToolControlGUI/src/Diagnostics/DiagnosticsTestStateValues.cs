/*
 * States a diagnostics test passes through, from idle and running to its results.
 */
namespace ToolControlGUI.Diagnostics
{
    public enum DiagnosticsTestStateValues
    {
        Idle,
        Running,
        Success,
        Failed,
        Warning,
        InfoOnly
    }
}
