/*
 * Wraps one WCF status value, fixed at construction, as the tool status display for a personal
 * tool.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
    public class PersonalToolStatusDisplay : IToolStatusDisplay
    {
        public PersonalToolStatusDisplay(WcfStatusType statusType)
        {
            StatusType = statusType;
        }
        public WcfStatusType StatusType { get; }
    }
}
