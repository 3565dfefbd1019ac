/*
 * Tracks one diagnostic check for data binding: its state, the ConditionInfo it ended with, and a
 * growing text of details. Start marks it Running, Finish stores a result and picks Success,
 * Warning or Failed, and ResetTestResults returns it to Idle and clears the result. Every setter
 * raises property-change notifications so a bound view refreshes. A test built with infoOnly keeps
 * the InfoOnly state for its whole life, because each state-changing path checks for it first, and
 * subclasses may override SetCurrentState to map results differently.
 */
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Diagnostics
{
    public abstract class AbstractDiagnosticTest : NotifyPropertyChangedBase
    {
        /// <summary>
        /// When true, a non-success result is shown as Warning instead of Failed.
        /// </summary>
        private readonly bool mFailureIsWarning;

        private DiagnosticsTestStateValues mCurrentState;
        private ConditionInfo mResult;
        private string mDetails;

        protected AbstractDiagnosticTest(string displayName, bool failureIsWarning = false, bool infoOnly = false)
        {
            DisplayName = displayName;
            mFailureIsWarning = failureIsWarning;
            if (infoOnly)
            {
                CurrentState = DiagnosticsTestStateValues.InfoOnly;
            }
        }

        public void ResetTestResults()
        {
            // InfoOnly survives a reset, so an info-only test never returns to Idle; the result is
            // cleared in either case.
            if(CurrentState != DiagnosticsTestStateValues.InfoOnly)
            {
                CurrentState = DiagnosticsTestStateValues.Idle;
            }
            Result = null;
        }

        public DiagnosticsTestStateValues CurrentState
        {
            get => mCurrentState;
            protected set
            {
                mCurrentState = value;
                OnPropertyChanged(nameof(CurrentState));
                // ResultInfo is derived from the state, so it must be re-announced whenever the
                // state changes.
                OnPropertyChanged(nameof(ResultInfo));
            }
        }

        public string ResultInfo
        {
            get
            {
                // Only Failed and Warning show a short result text; any other state yields null,
                // and so does a missing Result.
                if (mCurrentState == DiagnosticsTestStateValues.Failed
                    || mCurrentState == DiagnosticsTestStateValues.Warning)
                {
                    return Result?.ShortDisplay;
                }
                return null;
            }
        }

        public void Start(bool logStart = true)
        {
            if(logStart)
            {
                Log.Write("Starting diagnostics " + DisplayName);
            }
            if (CurrentState != DiagnosticsTestStateValues.InfoOnly)
            {
                CurrentState = DiagnosticsTestStateValues.Running;
            }
        }

        public void Finish(ConditionInfo result, bool logResult = true)
        {
            // Result is stored before the state changes so that the ResultInfo notification raised
            // by the state setter reads the new result.
            Result = result;
            if (logResult)
            {
                Log.Write("Finish diagnostics " + DisplayName + ": " + Result?.DevInfo());
            }
            SetCurrentState(result);
        }

        public virtual void SetCurrentState(ConditionInfo result)
        {
            if (CurrentState != DiagnosticsTestStateValues.InfoOnly)
            {
                // A null result counts as not successful, so it ends as Warning or Failed
                // depending on mFailureIsWarning.
                if (result != null && result.Condition == ConditionCodes.Success)
                {
                    CurrentState = DiagnosticsTestStateValues.Success;
                }
                else if (mFailureIsWarning)
                {
                    CurrentState = DiagnosticsTestStateValues.Warning;
                }
                else
                {
                    CurrentState = DiagnosticsTestStateValues.Failed;
                }
            }
        }

        public string DisplayName { get; }

        public ConditionInfo Result
        {
            get => mResult;
            set
            {
                mResult = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        public void UpdateDetails(string newDetails)
        {
            // The first call sets the text and later calls append on a new line, e.g. "A" then "B"
            // gives "A\nB".
            if (mDetails == null)
            {
                mDetails = newDetails;
            }
            else
            {
                mDetails += "\n" + newDetails;
            }
            // This literal must match the DetailInfo property name for bindings to refresh.
            OnPropertyChanged("DetailInfo");
        }

        public void ReplaceDetails(string newDetails)
        {
            mDetails = newDetails;
            OnPropertyChanged("DetailInfo");
        }

        public string DetailInfo
        {
            get => mDetails;
        }
    }
}
