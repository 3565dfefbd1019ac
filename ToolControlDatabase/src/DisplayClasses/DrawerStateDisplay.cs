/*
 * Holds the per-drawer view state for a device: whether it is trained, open or well scanned, and
 * which kinds of tools are in it, both overall and for the current employee. Most flags are plain
 * auto-properties that raise no change notification. Views are updated by calling Refresh, which
 * signals a change on RefreshMonitor. EmployeeIsValid is the one property that notifies on its own
 * when it changes.
 */
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class DrawerStateDisplay : NotifyPropertyChangedBase
    {
        public DrawerStateDisplay(int id, int height)
        {
            Id = id;
            Height = height;
        }

        public int Id { get; }
        public int Height { get; set; }
        public bool IsTrained { get; set; }
        public bool IsOpen { get; set; }
        public bool HasPendingVerifyOrConfirm { get; set; }
        public WcfEventLog PendingIncompleteScanEventLog { get; set; }
        public bool HasAlertedTool { get; set; }
        public bool HasIssuedTools { get; set; }
        public bool HasIssuedToolsManagedOutOfBox { get; set; }
        public bool HasNeedsVerifyOrConfirmTools { get; set; }
        /// <summary>
        /// Starts true, so a drawer counts as well scanned until a scan result sets it otherwise.
        /// </summary>
        public bool IsGoodScan { get; set; } = true;

        /// <summary>
        /// Never assigned; its name is only used by Refresh as the target of a change notification.
        /// </summary>
        public bool RefreshMonitor { get; }

        /// <summary>
        /// True when either the last scan was bad or the drawer is untrained; for example,
        /// IsGoodScan true and IsTrained false gives true.
        /// </summary>
        public bool GeneratesBadDrawerStateStatus => !IsGoodScan || !IsTrained;

        private bool mEmployeeIsValid;
        public bool EmployeeIsValid
        {
            get { return mEmployeeIsValid; }
            set
            {
                // Raises the change only on a real transition, so setting the same value twice
                // notifies once.
                if (mEmployeeIsValid != value)
                {
                    mEmployeeIsValid = value;
                    OnPropertyChanged(nameof(EmployeeIsValid));
                }
            }
        }

        public bool EmployeeHasAlertedTool { get; set; }
        public bool EmployeeHasIssuedTools { get; set; }
        public bool EmployeeHasIssuedToolsManagedOutOfBox { get; set; }
        public bool EmployeeHasNeedsVerifyOrConfirmTools { get; set; }

        public void Refresh()
        {
            OnPropertyChanged(nameof(RefreshMonitor));
        }
    }
}
