using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Diagnostics
{
    public class DiagnosticTestMonitor : AbstractDiagnosticTest
    {
        public ConditionLocations Location { get; }

        /// <summary>
        /// Key is the number used by status updates to match a monitor; 0 means it was not set.
        /// </summary>
        public DiagnosticTestMonitor(int key, string displayName, ConditionLocations location, bool isWarningOnly = false, bool isInfoOnly = false)
            : base(displayName, isWarningOnly, isInfoOnly)
        {
            Key = key;
            Location = location;
        }

        // This is here for StatusUpdates, because you need to be able to tell which one of the tests need to be changed.
        // it is 1 based, so 0 will mean this was not set.
        public int Key { get; }

        /// <summary>
        /// This is here for StatusUpdates, because you need to be able to tell which subtest need to be changed on for one full test list
        /// </summary>
        public int SubKey { get; set; }

        public void Finish(ConditionCodes errorCode, string details = null, bool logResult = true)
        {
            // Every result is tagged with this monitor's Location, so callers supply only the code
            // and details.
            Finish(new ConditionInfo(errorCode, Location, details), logResult);
        }
    }
}
