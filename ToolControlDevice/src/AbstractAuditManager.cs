/*
 * Runs an audit overlay in which the user picks audit types, scans a badge to start the audit, and
 * scans again to confirm it once a derived class has done the audit work. The constructor loads
 * the location's audit types and the logged-in employee's permissions, switches the device to
 * Audit mode, and routes login badge scans to OnBadgeScan, which ignores them until a selection is
 * made. Each scan goes to ProcessPrimaryBadgeScan or, when DualAuditors is set, to
 * ProcessSecondaryBadgeScan; these call CallBeginDeviceAudit, which passes the selected audits to
 * the derived BeginDeviceAudit. The derived class calls ConfirmAudit to open the second scan
 * round, which ends in PostConfirmationCleanup, while Cancel and Close end the overlay through
 * Dispose.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.Events.Device;
using static ToolControlDevice.Events;
using ToolControlDevice.Login;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlOperations.EventLog.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Windows.Controls;


namespace ToolControlDevice {
    public abstract class AbstractAuditManager : AbstractOverlayVM, IDisposable {
        protected IMediator mMediator;
        /// <summary>
        /// Decides what the next accepted scans do: while false a matching scan starts the audit,
        /// and once ConfirmAudit sets it a matching scan leads to PostConfirmationCleanup instead.
        /// </summary>
        private bool mDeviceAuditCompleted;

        /// <summary>
        /// Get-only, so it can be assigned only in this constructor; when true, a second auditor
        /// with Audit permission must scan after the primary in both rounds.
        /// </summary>
        public bool DualAuditors { get; }
        public bool IsEmployeeLoggedIn { get; }
        public IStateManager HardwareLayer { get; }
        public string Title { get; }
        /// <summary>
        /// Checked first in OnBadgeScan; it is true while audit types are being chosen and while
        /// BeginDeviceAudit runs, so scans in those phases have no effect.
        /// </summary>
        private bool mIgnoreBadgeScans;
        /// <summary>
        /// Receives false on cancel or failed close; the success path in Close does not call it.
        /// </summary>
        protected Action<bool> mCallback;
        
        private bool mAuditSelectionDone;
        /// <summary>
        /// Built once in the constructor with every entry unselected; AuditsSelectedCommand can run
        /// only after at least one entry is selected.
        /// </summary>
        public ObservableCollection<SelectableScreenObject> AuditTypes { get; }
        public bool AuditSelectionDone {
            get => mAuditSelectionDone;
            private set {
                mAuditSelectionDone = value;
                OnPropertyChanged(nameof(AuditSelectionDone));
            }
        }
        
        private EmployeeIdCardVM mPrimaryAuditorCard;
        public EmployeeIdCardVM PrimaryAuditorCard {
            get => mPrimaryAuditorCard;
            private set {
                if (mPrimaryAuditorCard != value) {
                    mPrimaryAuditorCard = value;
                    OnPropertyChanged(nameof(PrimaryAuditorCard));
                }
            }
        }
        
        private bool mPrimaryScanned;
        public bool PrimaryScanned {
            get => mPrimaryScanned;
            private set {
                if (mPrimaryScanned != value) {
                    mPrimaryScanned = value;
                    OnPropertyChanged(nameof(PrimaryScanned));
                }
            }
        }
        
        private EmployeeIdCardVM mSecondaryAuditorCard;
        public EmployeeIdCardVM SecondaryAuditorCard {
            get => mSecondaryAuditorCard;
            private set {
                if (mSecondaryAuditorCard != value) {
                    mSecondaryAuditorCard = value;
                    OnPropertyChanged(nameof(SecondaryAuditorCard));
                }
            }
        }
        
        private bool mSecondaryScanned;
        public bool SecondaryScanned {
            get => mSecondaryScanned;
            private set {
                if (mSecondaryScanned != value) {
                    mSecondaryScanned = value;
                    OnPropertyChanged(nameof(SecondaryScanned));
                }
            }
        }

        public AbstractAuditManager(IMediator mediator, Action<bool> OnAuditCompleted) {
            mMediator = mediator;
            mCallback = OnAuditCompleted;
            Title = GUIStrings.Select + ": " + GUIStrings.AuditTypes;
            DualAuditors = false;
            IsEmployeeLoggedIn = true;
            HardwareLayer = mediator.HardwareLayer;
            
            // The primary card is filled with the logged-in employee, and ProcessPrimaryBadgeScan
            // accepts only that employee's badge.
            PrimaryAuditorCard = new EmployeeIdCardVM(mediator, null);

            // One connection serves both queries; audit types are filtered by CurrentLocation,
            // while permissions are read for DeviceLocation.
            using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString)) {
                connection.Open();
                IEnumerable<AuditScreenObject> tempAudits = new AuditTypeDb(connection).GetAuditTypesForLocation(mMediator.CurrentLocation.Id).Select(x => new AuditScreenObject(x));
                AuditTypes = new ObservableCollection<SelectableScreenObject>(tempAudits.Select(x => new SelectableScreenObject(x, false)));

                // Holds the logged-in employee's combined permissions, which the primary card
                // needs for ChangeSelection.
                bool[] secondPerms = new ProfileDb(connection).GetEmployeeCombinedPermissions(mMediator.CurrentEmployee.Id, mMediator.DeviceLocation.Id);
                PrimaryAuditorCard.ChangeSelection(mMediator.CurrentEmployee.Id, secondPerms);
            }

            SecondaryAuditorCard = new EmployeeIdCardVM(mediator, null);
            
            // The mode change and the scan route set here are reversed only in Dispose, so every
            // way out of the overlay has to reach Dispose to put the device back in Normal mode.
            mMediator.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Audit);
            mMediator.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, nameof(AbstractAuditManager), "Device audit manager", OnBadgeScan));
            // Scans stay ignored until AuditsSelectedCommandExecute clears this flag.
            mIgnoreBadgeScans = true;
            CancelCommand = new SimpleCommand() {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelCommandExecute()
            };

            // CanExecute is read from the IsSelected flags each time it is evaluated, so the
            // command stays disabled while no audit type is checked.
            AuditsSelectedCommand = new SimpleCommand() {
                CanExecuteDelegate = x => AuditTypes.Any(a => a.IsSelected),
                ExecuteDelegate = x => AuditsSelectedCommandExecute()
            };
        }

        /// <summary>
        /// Opens the first scan round: badge scans are accepted from here on, and the sound prompts
        /// for the primary auditor.
        /// </summary>
        private void AuditsSelectedCommandExecute() {
            mIgnoreBadgeScans = false;
            AuditSelectionDone = true;
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanBadgeOfPrimaryAuditor));
        }

        private void OnBadgeScan(UserScanData scanData) {
            // Scans are dropped here during type selection and while the derived audit runs.
            if (mIgnoreBadgeScans) return;
            
            WcfEmployee employee;
            using (DbConnection connection = DalFactory.GetDbConnection(mMediator.DbConnectionString)) {
                connection.Open();
                employee = new EmployeeDb(connection).GetByBadge(scanData.ScanValue);
            }
            
            // For an unknown badge the error is followed by a prompt that fits the current stage:
            // the primary prompt until the primary has scanned, the second-badge prompt after
            // that.
            if (employee == null) {
                Log.Write("Badge not found in the database for primary auditor badge scan.");
                mMediator.EventManager.GetEvent<OverlayRequestEvent>()
                         .Publish(new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.Invalid + ": " + GUIStrings.Badge, 3000));
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IncorrectBadgeScan));
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(PrimaryScanned ? SoundFiles.ScanSecondBadge : SoundFiles.ScanBadgeOfPrimaryAuditor));
            }
            else if (!PrimaryScanned) {
                // The raw scan value is checked against the logged-in employee, so a badge that
                // exists in the database but belongs to someone else is rejected inside
                // ProcessPrimaryBadgeScan.
                ProcessPrimaryBadgeScan(scanData.ScanValue);
                
            }
            else if (!SecondaryScanned && DualAuditors) {
                // A known badge that reaches none of these branches, because the primary has
                // scanned and no second auditor is still needed, is ignored.
                ProcessSecondaryBadgeScan(employee);
            }
        }

        /// <summary>
        /// Serves both rounds: before ConfirmAudit a match starts the audit, and after it a match
        /// leads to cleanup; when a second auditor is needed, a match only prompts for the second
        /// badge.
        /// </summary>
        private void ProcessPrimaryBadgeScan(string badge) {
            if (LoginPermissionChecker.BadgeMatchesEmployee(mMediator.CurrentEmployee, badge)) {
                PrimaryScanned = true;

                if (DualAuditors) {
                    // Keep going, get the secondary badge
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanSecondBadge));
                }
                else {
                    if (!mDeviceAuditCompleted) {
                        // Single-auditor start: one matching scan is enough to begin the audit.
                        CallBeginDeviceAudit();
                    }
                    else {
                        // Single-auditor confirmation after ConfirmAudit.
                        PostConfirmationCleanup();
                    }
                }
            }
            else {
                // PrimaryScanned stays false, so the next scan is tried as the primary again after
                // the error sound and re-prompt.
                Log.Write("Badge does not match primary auditor badge.");
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new TimedTextOverlayVM(
                    GUIStrings.Audit, GUIStrings.ScanBadge + ": " + GUIStrings.PrimaryAuditor, 3000));
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IncorrectBadgeScan));
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanBadgeOfPrimaryAuditor));
            }
        }

        /// <summary>
        /// Before the audit it checks the Audit permission and rejects the primary's own badge,
        /// then records the second auditor; after ConfirmAudit the badge must match that recorded
        /// auditor.
        /// </summary>
        private void ProcessSecondaryBadgeScan(WcfEmployee employee) {
            if (!mDeviceAuditCompleted) {
                using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString)) {
                    connection.Open();
                    var secondPerms = new ProfileDb(connection).GetEmployeeCombinedPermissions(employee.Id, mMediator.DeviceLocation.Id);
                    // The permission array is indexed by the Permissions
                    // value, so it must cover the Audit entry.
                    if (!secondPerms[(int)Permissions.Audit]) {
                        Log.Write("Employee does not have audit permission for secondary auditor badge scan.");
                        mMediator.EventManager.GetEvent<OverlayRequestEvent>()
                                 .Publish(new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.PermissionError, 3000));
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IncorrectBadgeScan));
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanSecondBadge));
                        return;
                    }

                    // The primary card holds the logged-in employee, so this stops one person from
                    // acting as both auditors.
                    if (LoginPermissionChecker.BadgeMatchesEmployee(PrimaryAuditorCard.Employee, employee.Badge)) {
                        Log.Write("Secondary auditor cannot be the same as the primary auditor.");
                        mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new TimedTextOverlayVM(
                            GUIStrings.Audit, GUIStrings.Badge + ": " + GUIStrings.AlreadyInUse, 3000));
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IncorrectBadgeScan));
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanSecondBadge));
                        return;
                    }
                    
                    // The card records who scanned, so the confirmation round can demand the same
                    // person's badge.
                    SecondaryAuditorCard.ChangeSelection(employee.Id, secondPerms);
                }

                SecondaryScanned = true;
                // Logs the second user against the current EventInfo before the audit begins.
                mMediator.SaveEventLogToDatabase(AuditLogBuilder.SecondUser(mMediator.EventInfo, employee.Id));
                CallBeginDeviceAudit();
            }
            else {
                if (LoginPermissionChecker.BadgeMatchesEmployee(SecondaryAuditorCard.Employee, employee.Badge)) {
                    SecondaryScanned = true;
                    PostConfirmationCleanup();
                }
                else {
                    Log.Write("Badge does not match secondary auditor badge.");
                    mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new TimedTextOverlayVM(
                        GUIStrings.Audit, GUIStrings.ScanBadge + ": " + GUIStrings.SecondaryAuditor, 3000));
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IncorrectBadgeScan));
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanSecondBadge));
                }
            }
        }

        protected void CallBeginDeviceAudit() {
            // Scans are ignored and both flags are reset, so after ConfirmAudit each auditor has
            // to scan again to confirm.
            mIgnoreBadgeScans = true;
            PrimaryScanned = false;
            SecondaryScanned = false;
            // Only checked entries are passed; the cast targets AuditScreenObject because the
            // constructor wraps only those.
            BeginDeviceAudit(AuditTypes.Where(x => x.IsSelected).Select(y => y.WrappedScreenObject as AuditScreenObject).ToList());
        }

        /// <summary>
        /// Derived classes call this once their audit work is done; until then scans stay ignored
        /// from CallBeginDeviceAudit and no confirmation can happen.
        /// </summary>
        protected void ConfirmAudit() {
            mDeviceAuditCompleted = true;
            mIgnoreBadgeScans = false;
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanBadgeOfPrimaryAuditor));
        }

        protected abstract void BeginDeviceAudit(List<AuditScreenObject> audits);
        protected abstract void PostConfirmationCleanup();
        
        public ICommand CancelCommand { get; }
        public ICommand AuditsSelectedCommand { get; }
        
        /// <summary>
        /// In order it saves a Failed event log, plays the cancel sound, reports false through
        /// mCallback, and then disposes.
        /// </summary>
        protected virtual void CancelCommandExecute() {
            Log.Write("User input");
            mMediator.SaveEventLogToDatabase(AuditLogBuilder.Failed(mMediator.EventInfo,GUIStrings.Audit + ": " + GUIStrings.Cancelled));
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AuditCanceled));
            mCallback?.Invoke(false);
            Dispose();
        }

        /// <summary>
        /// A failed close goes through the same path as a user cancel, including the Failed log
        /// entry.
        /// </summary>
        protected void Close(bool success) {
            if (success) {
                mMediator.EventManager.GetEvent<OverlayRequestEvent>()
                         .Publish(new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.Success, 3000));
                Dispose();
            }
            else {
                CancelCommandExecute();
            }
        }

        /// <summary>
        /// OnFinished from the base class runs first; then the scan route is released with a null
        /// handler and the operating mode goes back to Normal, which reverses both publishes made
        /// in the constructor.
        /// </summary>
        public void Dispose() {
            OnFinished();
            mMediator.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, nameof(AbstractAuditManager), "Device audit manager", null));
            mMediator.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
        }
    }
}
