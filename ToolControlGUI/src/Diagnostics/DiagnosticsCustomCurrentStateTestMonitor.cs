/*
 * A test monitor whose displayed state is chosen by the caller instead of being derived from the
 * result.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Diagnostics
{
    public class DiagnosticsCustomCurrentStateTestMonitor : DiagnosticTestMonitor
    {
        public DiagnosticsCustomCurrentStateTestMonitor(int key, string displayName, ConditionLocations location)
            : base(key, displayName, location)
        { }

        public void Finish(ConditionCodes errorCode, DiagnosticsTestStateValues stateValue, string details = null)
        {
            // Calls the base two-argument Finish directly, past the throwing method below, and
            // then sets CurrentState from stateValue.
            base.Finish(errorCode, details, true);
            CurrentState = stateValue;
        }
        public override void SetCurrentState(ConditionInfo result) { }
        /// <summary>
        /// This hiding method applies only to calls made through this type; a call through a
        /// DiagnosticTestMonitor reference still reaches the base method.
        /// </summary>
        public new void Finish(ConditionCodes errorCode, string details = null, bool logResult = true) { throw new System.NotSupportedException(); }
    }
}
