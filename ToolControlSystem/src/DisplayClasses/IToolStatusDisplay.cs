/*
 * Declares the read-only status type that a tool status display exposes.
 */
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    public interface IToolStatusDisplay
    {
        WcfStatusType StatusType { get; }
    }
}
