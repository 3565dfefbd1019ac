/*
 * Drives a tool crib device's main screen. An attendant logs in by scanning a badge, then
 * employees scan to pick a work location and start a session; admin mode, tool import, diagnostics
 * and the printer editor are reached through commands. CurrentScreenManager records the active
 * screen, and badge scans are handled only while this manager is that screen. Attendant login
 * passes a license check overlay before AttendantEmployeeUpdate stores the employee and
 * permissions; the locked placeholder employee stands for logout. Session, admin and widget
 * managers are created lazily and dropped on logout or Dispose, and a pending software update is
 * offered only when the session employee is the locked placeholder.
 */
using System;
using System.Data.Common;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice.Login;
using ToolControlDevice.Printer;
using ToolControlDevice.Hardware;
using ToolControlDevice.ToolCrib;
using ToolControlGUI;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Licensing;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Tools;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlGUI.WpfResources.Converters;
using ToolControlOperations;
using ToolControlOperations.EventLog.Events;
using ToolControlOperations.EventLog.Events.Device;

namespace ToolControlDevice.StateManagers
{
    public class ToolCribStateManager : NotifyPropertyChangedBase, IToolCribScreenManager, IStateManager
    {
        #region Public Members

        public ICommand AttendantLogoutCommand { get; }

        public ICommand EmployeeRequestLogoutCommand { get; }

        public ICommand AdminModeCommand { get; }

        public ICommand ImportToolsCommand { get; }

        public ICommand DiagnosticsCommand { get; }

        public ICommand PrintersEditorCommand { get; }

        public string LogOutMessage => GUIStrings.LogoutClick;

        public bool IsSimulator => false;

        public ToolListVM ToolListManager { get; } = null;

        /// <summary>
        /// A tool crib has no hardware to monitor.
        /// </summary>
        public IDisposable HardwareMonitor => null;

        /// <summary>
        /// The old value is compared with this before it is replaced and the new value after, so
        /// the scan handler is unsubscribed when this manager stops being current and subscribed
        /// when it becomes current. Reassigning the same value does nothing, which keeps a second
        /// subscription from being added.
        /// </summary>
        public IToolCribScreenManager CurrentScreenManager
        {
            get => mCurrentScreenManager;
            set
            {
                if (mCurrentScreenManager != value)
                {
                    if (mCurrentScreenManager != null) mCurrentScreenManager.IsSelected = false;
                    if (mCurrentScreenManager == this)
                    {
                        mMediator.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
                    }
                    mCurrentScreenManager = value;
                    if (mCurrentScreenManager == this)
                    {
                        mMediator.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.UIThread);
                    }
                    // When the new value is this manager, setting IsSelected goes through
                    // WidgetManager and creates a fresh widget manager if the last one was
                    // disposed.
                    if (mCurrentScreenManager != null) mCurrentScreenManager.IsSelected = true;
                    OnPropertyChanged(nameof(CurrentScreenManager));
                }
            }
        }

        private IToolCribScreenManager mCurrentScreenManager;

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                // Reading WidgetManager here creates the widget manager on first use.
                WidgetManager.IsSelected = value;
            }
        }

        private bool mIsSelected;

        public EmployeeSessionManager EmployeeSessionManager
        {
            get
            {
                // The session manager's callback always reports the locked placeholder, which
                // SessionEmployeeUpdated treats as the end of the session. That method also
                // disposes and clears this field, so the next access builds a new session manager.
                if (mEmployeeSessionManager == null)
                    mEmployeeSessionManager = new EmployeeSessionManager(mMediator, () => SessionEmployeeUpdated(EmployeeDefaults.EmployeeLocked));
                return mEmployeeSessionManager;
            }
        }

        private EmployeeSessionManager mEmployeeSessionManager;

        public AdminModeManager AdminModeManager
        {
            get
            {
                // The close callback returns the screen to this manager and clears the field, so
                // each entry into admin mode gets a new AdminModeManager.
                if (mAdminModeManager == null)
                    mAdminModeManager = new AdminModeManager(mMediator, CloseAdminModeManager);
                return mAdminModeManager;
            }
        }

        public WidgetManagerVM WidgetManager
        {
            get
            {
                if (mWidgetManager == null)
                {
                    mWidgetManager = new WidgetManagerVM(mMediator);
                    // A rebuilt widget manager takes the current selection state, because
                    // AttendantEmployeeUpdate disposes it on every attendant change.
                    mWidgetManager.IsSelected = IsSelected;
                }

                return mWidgetManager;
            }
        }

        /// <summary>
        /// Once an attendant is logged in, the prompt asks for an employee badge; otherwise it asks
        /// for an attendant badge.
        /// </summary>
        public string Instructions => mMediator.IsEmployeeLoggedIn
            ? GUIStrings.LoginScanEmployeeBadge
            : GUIStrings.LoginScanAttendantBadge;
        #endregion

        #region Private Members

        /// <summary>
        /// Indexed by (int)Permissions. It holds the attendant's combined permissions and is null
        /// while no attendant is logged in, which the CanExecute checks below rely on.
        /// </summary>
        private bool[] mAttendantPermissions;

        private IMediator mMediator;

        private AdminModeManager mAdminModeManager = null;

        private WidgetManagerVM mWidgetManager = null;

        private void CloseAdminModeManager()
        {
            CurrentScreenManager = this;
            mAdminModeManager = null;
        }

        #endregion

        #region Construction/Destruction

        public ToolCribStateManager(IMediator mediator)
        {
            mMediator = mediator;

            // This subscription lasts for the manager's lifetime and is removed in Dispose.
            mMediator.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Subscribe(OnSoftwareUpdatePending);

            // Making this the current screen before the commands are built subscribes the scan
            // handler and creates the widget manager.
            CurrentScreenManager = this;
            // Attendant logout passes the locked placeholder to AttendantEmployeeUpdate. It is
            // enabled only on the main screen, not while a session or admin mode is showing.
            AttendantLogoutCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => AttendantEmployeeUpdate(EmployeeDefaults.EmployeeLocked),
                CanExecuteDelegate = x => mMediator.IsEmployeeLoggedIn && CurrentScreenManager == this
            };
            // Enabled whenever the session employee is not the locked placeholder; execution
            // commits through the session manager's own command.
            EmployeeRequestLogoutCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => EmployeeSessionManager?.CommitCommand.Execute(null),
                CanExecuteDelegate = x => mMediator.SessionEmployee.Id != EmployeeDefaults.EmployeeLocked.Id
            };
            AdminModeCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => CurrentScreenManager = AdminModeManager,
                CanExecuteDelegate = x => mMediator.IsEmployeeLoggedIn,
            };
            ImportToolsCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => ImportToolsCommandExecute(),
                CanExecuteDelegate = x => ImportToolsCommandCanExecute()
            };
            DiagnosticsCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => DiagnosticsCommandExecute(),
                CanExecuteDelegate = x => DiagnosticsCommandCanExecute()
            };
            PrintersEditorCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => PrintersEditorCommandExecute(),
                CanExecuteDelegate = x => PrintersEditorCommandCanExecute()
            };
        }

        /// <summary>
        /// The main screen holds no editable state; any other screen is asked itself.
        /// </summary>
        public bool AreThereUnsavedChanges()
        {
            if (CurrentScreenManager == this)
            {
                return false;
            }
            else
            {
                return CurrentScreenManager.AreThereUnsavedChanges();
            }
        }

        public string CurrentStatus => "CurrentScreenManager: " + (mCurrentScreenManager?.GetType()?.ToString() ?? "null");

        /// <summary>
        /// Releases the lazily created widget and session managers, then removes both event
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (mWidgetManager != null)
            {
                mWidgetManager.Dispose();
                mWidgetManager = null;
            }

            if (mEmployeeSessionManager != null)
            {
                mEmployeeSessionManager.Dispose();
                mEmployeeSessionManager = null;
            }

            mMediator.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
            mMediator.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Unsubscribe(OnSoftwareUpdatePending);
        }
        #endregion

        #region Employee Session Methods

        /// <summary>
        /// Shows a please-wait overlay that runs LicenseCheck. AttendantEmployeeUpdate is handed to
        /// the check through the mediator's error handler factory, so the login is applied through
        /// that path rather than directly here.
        /// </summary>
        private void AttendantEmployeeLogin(WcfEmployee employee, bool[] permissions = null)
        {
            // License check
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new PleaseWaitVM(
                () => LicenseCheck.Check(mMediator, mMediator.ErrorHandlerFactory.Get(() => AttendantEmployeeUpdate(employee, permissions), ConditionLocations.ToolCribStateManager_OnUserScanEvent))
                , GUIStrings.Verifying + ": " + GUIStrings.License
                , mMediator
                , null
                , null
            ));
        }

        /// <summary>
        /// Handles both attendant login and logout. The widget manager is disposed first, so the
        /// next WidgetManager access builds widgets for the new employee.
        /// </summary>
        private void AttendantEmployeeUpdate(WcfEmployee employee, bool[] permissions = null)
        {
            // Dispose of current widgets
            if (mWidgetManager != null)
            {
                mWidgetManager.Dispose();
                mWidgetManager = null;
                OnPropertyChanged(nameof(WidgetManager));
            }

            // The locked placeholder's id means logout. The access log entry is saved before the
            // current employee is reset, while on login the employee is set before the entry is
            // saved.
            if (employee.Id == EmployeeDefaults.EmployeeLocked.Id)
            {
                mMediator.SaveEventLogToDatabase(AccessLogBuilder.ToolCribAttendantLogout(mMediator.EventInfo));
                mAttendantPermissions = null;
                mMediator.SetCurrentEmployee(EmployeeDefaults.EmployeeLocked);
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AttendantLogout));
                // Re-offers any stored update version, because the current employee has just
                // become the locked placeholder.
                OnSoftwareUpdatePending(mSoftwareUpdatePending);
            }
            // Attendent Logged In 
            else
            {
                mMediator.SetCurrentEmployee(employee);
                mAttendantPermissions = permissions;
                mMediator.SaveEventLogToDatabase(AccessLogBuilder.ToolCribAttendantLogin(mMediator.EventInfo));
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(SoundFiles.AttendantAccessGranted,
                    string.Format(EnumStrings.SoundFiles_AttendantAccessGranted, employee.FirstName + " " + employee.LastName)));
            }

            // When attendant, dispatch to UI thread to enforce paint
            OnPropertyChanged(nameof(Instructions));
            // Forces commands to re-run CanExecute on the UI thread; for example,
            // AttendantLogoutCommand becomes enabled right after a login.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CommandManager.InvalidateRequerySuggested();
            });
        }

        /// <summary>
        /// The locked placeholder ends the session at the current UTC time and returns to the main
        /// screen, which resubscribes scans. The session manager is disposed only after the screen
        /// has moved off it. Any other employee switches the screen to the session manager,
        /// creating it if needed and unsubscribing scans through the CurrentScreenManager setter.
        /// </summary>
        private void SessionEmployeeUpdated(WcfEmployee employee)
        {
            if (employee.Id == EmployeeDefaults.EmployeeLocked.Id)
            {
                // End the employee's session
                mMediator.EndSession(DateTime.UtcNow);
                OnSoftwareUpdatePending(mSoftwareUpdatePending);
                CurrentScreenManager = this;
                mEmployeeSessionManager.Dispose();
                mEmployeeSessionManager = null;
            }
            else
            {
                CurrentScreenManager = EmployeeSessionManager;
            }

            OnPropertyChanged(nameof(Instructions));
        }

        /// <summary>
        /// Reports true to the callback at once, whatever the flags say.
        /// </summary>
        public void Shutdown(bool removePower, bool immediateLogout, Action<bool> callback)
        {
            Log.Write("Shutdown requested");
            callback?.Invoke(true);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs inside ExceptionDisplayHandler, so an exception is reported under this handler's
        /// condition location. Blank scans and badges with no matching employee are ignored without
        /// a sound. With no attendant logged in, the scanner needs the attendant permission;
        /// otherwise the scanner needs the employee permission and a connected signature pad.
        /// </summary>
        private void OnUserScanEvent(UserScanData scan)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolCribStateManager_OnUserScanEvent, mMediator, () =>
            {
                // Only react to a scan if we're in a tool crib mode
                if (CurrentScreenManager != this)
                    return;

                // Check to see if the scanned badge is valid
                if (string.IsNullOrWhiteSpace(scan.ScanValue))
                {
                    return;
                }

                // The connection is disposed when the using block ends. The admin ancestor id for
                // the work location selector is read while the connection is still open.
                using (DbConnection conn = DalFactory.GetDbConnection(mMediator.DbConnectionString))
                {
                    conn.Open();

                    // Get matching employee if exists
                    WcfEmployee emp = new EmployeeDb(conn).GetByBadge(scan.ScanValue);

                    // Don't do anything if we don't find a matching employee
                    if (emp == null)
                        return;

                    // Get the access permissions of this employee
                    bool[] empPermissions = new ProfileDb(conn).GetEmployeeCombinedPermissions(emp.Id, mMediator.DeviceLocation.Id);

                    // If an attendant is not currently logged in || EmployeeManager.Logoutbutton hit
                    if (!mMediator.IsEmployeeLoggedIn)
                    {
                        // Require the employee to have attendant permission
                        if (!empPermissions[(int)Permissions.ManageToolCribAttendant])
                        {
                            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied));
                            return;
                        }

                        // The permissions are passed through the license check so
                        // AttendantEmployeeUpdate can store them for the command checks.
                        AttendantEmployeeLogin(emp, empPermissions);
                    }

                    // If an attendant is currently logged in
                    else
                    {
                        // Require the employee to have employee permission and a connected signature pad
                        if (empPermissions[(int)Permissions.ManageToolCribEmployee] && TopazSignaturePadHelper.CheckConnection(mMediator, mMediator.DeviceConfig))
                        {
                            // Scans are dropped while the work location is being chosen, so
                            // another badge cannot start a second selection.
                            // OnWorkLocationSelectComplete restores the subscription when the
                            // selection is cancelled.
                            mMediator.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
                            new WorkLocationSelectManager(mMediator, mMediator.DeviceLocation.Id, emp,
                                new LocationTreeDb(conn).GetAdminAncestorId(mMediator.EventInfo.DeviceParentLocationId), OnWorkLocationSelectComplete, true);
                        }

                        else
                            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied));
                    }
                }
            });
        }

        /// <summary>
        /// A null employee means the selection was cancelled: an activity sound plays and scanning
        /// resumes. Otherwise a session starts with LogInCompleteData, leaving Result and both
        /// flags at their defaults, and the screen switches to the session manager.
        /// </summary>
        private void OnWorkLocationSelectComplete(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
        {
            if (employee != null)
            {
                mMediator.StartSession(new LogInCompleteData() { Employee = employee, WorkLocationParentId = workLocationParentId, WorkLocation = workLocation, LocationGeneric = locationGeneric, WorkOrder = workOrder });
                SessionEmployeeUpdated(employee);
            }
            else
            {
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Activity));
                mMediator.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.UIThread);
            }
        }

        /// <summary>
        /// The last update version received. It is kept so both logout paths can offer the update
        /// again.
        /// </summary>
        private string mSoftwareUpdatePending;

        #region Logout/Software Update Event Handlers

        /// <summary>
        /// Displays a communication dialog when an update is available
        /// </summary>
        /// <param name="newSoftwareVersion">new software version</param>
        private void OnSoftwareUpdatePending(string newSoftwareVersion)
        {
            // Stored even when null or empty, which clears an earlier pending version. The dialog
            // appears only for a non-empty version while the session employee is the locked
            // placeholder; otherwise the offer waits for the next logout.
            mSoftwareUpdatePending = newSoftwareVersion;

            if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
            {
                if(mMediator.SessionEmployee.Id == EmployeeDefaults.EmployeeLocked.Id)
                {
                    mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                        new DialogOverlayVM(
                            string.Format(
                                GUIStrings.VerifySoftwareUpdate,
                                "9.2.4.0",
                                newSoftwareVersion),
                            mMediator,
                            x => OnSoftwareUpdateResponse(x, mSoftwareUpdatePending))
                    );
                }
            }
        }

        /// <summary>
        /// Used by the communication dialog to trigger a software update
        /// </summary>
        /// <param name="response">indicates whether to update</param>
        private void OnSoftwareUpdateResponse(bool response, string updateVersion)
        {
            // Accepting publishes a shutdown request with the UpdateDevice file type. Declining
            // only logs, and the stored version remains, so the question returns at the next
            // logout. Exceptions are logged and not rethrown.
            try
            {
                if (response == true)
                {
                    Log.Write("Update accepted");
                    mMediator.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ToolControlGUI.Shared.Devices.ShutdownRequestInfo("Tool crib state manager", mSoftwareUpdatePending, FileTypes.UpdateDevice));
                }
                else
                {
                    Log.Write("Update NOT accepted, we will ask again later");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        #endregion

        #region Control/Menu Handler

        private void ImportToolsCommandExecute()
        {
            Log.Write("User input");

            // Starts the tool importer for the device's own location.
            new ToolControlGUI.Tools.Importer.ToolImporter(
                mMediator.DeviceLocation.Id,
                mMediator
            ).StartImportProcess();
        }

        private bool ImportToolsCommandCanExecute()
        {
            // Requires an attendant who has both the tool import and tool master permissions;
            // after logout the null array disables the command.
            return 
                mAttendantPermissions != null &&
                mAttendantPermissions[(int)Permissions.Imp_Tools] &&
                mAttendantPermissions[(int)Permissions.TCCIT_Tool_Master];
        }

        private void DiagnosticsCommandExecute()
        {
            Log.Write("User input");

            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DiagnosticsOverlayVM(mMediator));
        }

        private bool DiagnosticsCommandCanExecute()
        {
            // While the permissions array is null, the null-conditional index gives null, which is
            // not equal to true, so the command is disabled.
            return mAttendantPermissions?[(int)Permissions.Diagnostics] == true;
        }

        private void PrintersEditorCommandExecute()
        {
            Log.Write("User input");
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DevicePrintersEditorVM(mMediator));
        }

        private bool PrintersEditorCommandCanExecute()
        {
            // The printer editor is available to anyone logged in, without a permission check.
            return mMediator.IsEmployeeLoggedIn;
        }
        #endregion
        #endregion

        public void StartAudit()
        {
        }
    }
}
