/*
 * Runs the admin client's session lifecycle: startup, connection to the service, login, choice of
 * location, logout and teardown. Initialize checks the program mutex, adds a keyboard listener and
 * starts a MediatorInitializer behind a progress overlay. OnInitializeResult then does one of
 * three things: it wires up the service channels and shows the login overlay, it shuts down on a
 * software version mismatch, or it offers retry, shutdown or a new connection. Login passes a
 * license check, loads the employee from the local SQLite database and may ask for a location.
 * Screen managers are built lazily and thrown away on logout, and a lost channel logs out and
 * reconnects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.History;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Licensing;
using ToolControlGUI.Locations;
using ToolControlGUI.MasterTools;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Printer;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.ToolState;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    /// <summary>
    /// Acts as the display manager for the admin client. Every manager and overlay it creates
    /// receives `this`, so they reach the service, the database connection string and the event
    /// aggregator through it.
    /// </summary>
    public class Mediator : AbstractDisplayManagerInfo, IAdminInfo
    {
        #region Members

        /// <summary>
        /// Holds the keyboard listener and any scanner interfaces returned by initialization.
        /// Dispose releases all of them.
        /// </summary>
        private readonly List<IDisposable> mListenerList = new List<IDisposable>();

        /// <summary>
        /// These backing fields stay null until their property is first read. ResetManagers
        /// disposes them and sets them back to null, so the next session builds new instances.
        /// </summary>
        private WidgetManagerVM mWidgetManager;
        private LocationsManager mLocationsManager;
        private MasterToolsManager mMasterToolsManager;
        private ToolStatesVM mToolStatesManager;
        private EmployeesManager mEmployeesManager;
        private GroupsManager mGroupsManager;
        private HistoryVM mHistoryManager;
        private SettingsManager mSettingsManager;
        private ReportsManager mReportsManager;
        private VerificationsManager mVerificationsManager;
        /// <summary>
        /// Holds the tab that is currently shown. While its IsChanged is true, logout and changing
        /// the current location are both blocked.
        /// </summary>
        private IAdminTabItem mCurrentScreenManager;
        /// <summary>
        /// Created on each successful initialization and detached in Dispose.
        /// </summary>
        private AdminSessionLogoutMonitor mAdminSessionLogoutMonitor;
        private readonly AdminServiceConnectionInfo mServiceConnectionInfo;
        /// <summary>
        /// Taken from preferences in the constructor and passed to every MediatorInitializer run,
        /// including reconnects.
        /// </summary>
        private readonly bool mInMemoryDatabase;
        #endregion

        #region Properties
        /// <summary>
        /// Assigned only when initialization succeeds, so it stays null until then.
        /// </summary>
        public WcfDbConnectionInfo DbConnectionInfo { get; private set; }

        public AdminServiceConnectionInfo SelectedServiceConnectionInfo => this.mServiceConnectionInfo;

        /// <summary>
        /// The `??` with an assignment inside creates the manager on first read and returns the
        /// cached instance after that.
        /// </summary>
        public WidgetManagerVM WidgetManager => this.mWidgetManager ?? (this.mWidgetManager = new WidgetManagerVM(this));

        public LocationsManager LocationsManager => this.mLocationsManager ?? (this.mLocationsManager = new LocationsManager(this));

        public MasterToolsManager MasterToolsManager => this.mMasterToolsManager ?? (this.mMasterToolsManager = new MasterToolsManager(this, true));

        /// <summary>
        /// Unlike the other managers, this one has a setter that raises PropertyChanged.
        /// ResetManagers sets it to null through the setter, and a binding that reads it again
        /// after the notification gets a freshly built ToolStatesVM from the getter.
        /// </summary>
        public ToolStatesVM ToolStatesManager
        {
            get
            {
                return mToolStatesManager ?? (this.mToolStatesManager = new ToolStatesVM(this));
            }
            private set
            {
                mToolStatesManager = value;
                this.OnPropertyChanged(nameof(ToolStatesManager));
            }
        }

        public EmployeesManager EmployeesManager => this.mEmployeesManager ?? (this.mEmployeesManager = new EmployeesManager(this));

        public GroupsManager GroupsManager => this.mGroupsManager ?? (this.mGroupsManager = new GroupsManager(this));

        public HistoryVM HistoryManager => this.mHistoryManager ?? (this.mHistoryManager = new HistoryVM(this));

        public SettingsManager SettingsManager => this.mSettingsManager ?? (this.mSettingsManager = new SettingsManager(this));

        public ReportsManager ReportsManager => this.mReportsManager ?? (this.mReportsManager = new ReportsManager(this));

        public VerificationsManager VerificationsManager => this.mVerificationsManager ?? (this.mVerificationsManager = new VerificationsManager(this));

        public IAdminTabItem CurrentScreenManager
        {
            get { return this.mCurrentScreenManager; }
            // Assigning the same tab again does nothing. Otherwise the old tab is deselected
            // before the new one is selected, so only one tab is marked at a time.
            set
            {
                if (this.mCurrentScreenManager != value)
                {
                    if (this.mCurrentScreenManager != null)
                    {
                        this.mCurrentScreenManager.IsSelected = false;
                    }

                    this.mCurrentScreenManager = value;

                    if (this.mCurrentScreenManager != null)
                    {
                        this.mCurrentScreenManager.IsSelected = true;
                    }
                }
            }
        }

        public ICommand UpdateCurrentLocationCommand { get; }
        public ICommand HotLinkCommand { get; }
        public ICommand LogoutCommand { get; }

        /// <summary>
        /// The path is relative, so File.Exists resolves it against the process's current
        /// directory, not the executable's folder.
        /// </summary>
        public bool IsLocalUserInstall => File.Exists(@".\LocalUserData.txt");

        #endregion

        #region Public Methods

        /// <summary>
        /// A null ProgramMutex is taken to mean another instance holds it. The message overlay's
        /// callback then shuts the application down, and no listener or sync is started.
        /// </summary>
        public void Initialize()
        {
            if (ProgramMutex == null)
            {
                var msgData = new MessageOverlayVM(GUIStrings.AdminClientAnotherInstanceRunning, this, () => Shutdown("Failed to acquire mutex"));
                msgData.Launch();
                return;
            }

            Log.Write("Init keyboard listener");
            mListenerList.Add(new KeyboardListener(EventManager));
            // False selects the first-run "Initializing" caption rather than the reconnect
            // caption.
            SyncDbBackground(false);
        }

        /// <summary>
        /// The caption depends on the flag. A reconnect shows the service connection error text
        /// followed by "Connecting", and a first run shows "Initializing".
        /// </summary>
        private void SyncDbBackground(bool isReinitializing)
        {
            var syncDbOverlay = new ProcessStatusOverlayVM(new MediatorInitializer(this, mServiceConnectionInfo, OnInitializeResult, isReinitializing, mInMemoryDatabase), isReinitializing ? GUIStrings.ServiceConnectionError + ": " + GUIStrings.Connecting : GUIStrings.Initializing, this);
            syncDbOverlay.Launch();
        }

        /// <summary>
        /// Receives the outcome of a MediatorInitializer run, on first start and on every retry or
        /// reconnect.
        /// </summary>
        private void OnInitializeResult(AdminMediatorServiceResults results)
        {
            // Scanner interfaces are kept whatever the result condition is, so Dispose still
            // releases them when initialization fails.
            if (results.ScannerInterfaces != null)
            {
                mListenerList.AddRange(results.ScannerInterfaces);
            }

            // On success, the service and stream proxies and both halves of the connection info
            // are stored before the channel events are hooked and the login overlay appears.
            if (results.Result.Condition == ConditionCodes.Success)
            {
                this.ServiceInterface = results.ServiceInterface;
                this.StreamInterface = results.StreamInterface;
                this.DbConnectionInfo = results.ConnectionInfo.DbInfo;
                this.ServiceInfo = results.ConnectionInfo.ServiceInfo;
                
                ((ICommunicationObject)this.ServiceInterface).Closed += this.OnChannelClosedOrFaulted;
                ((ICommunicationObject)this.ServiceInterface).Faulted += this.OnChannelClosedOrFaulted;

                // The inactivity timeout only starts once a usable service connection exists.
                this.mAdminSessionLogoutMonitor = new AdminSessionLogoutMonitor(this);
                this.mAdminSessionLogoutMonitor.InactivityTimeoutEvent += this.OnInactivityTimeoutEvent;

                ShowLogIn();
            }
            else if (results.Result.Condition == ConditionCodes.IncorrectSoftwareVersion)
            {
                Shutdown("Software update");
            }
            else
            {
                // The ids 0, 1 and 2 label the three buttons. Retry reruns the sync in reconnect
                // mode, Shutdown exits, and the third publishes WindowReinitializeRequestEvent so
                // a different service connection can be picked.
                var choices = new List<ScreenObjectSelectorDisplay>
                {
                    new ScreenObjectSelectorDisplay(new NameId(0, GUIStrings.Retry), x =>
                    {
                        SyncDbBackground(true);
                    }, this.ErrorHandlerFactory),
                    new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.Shutdown), x => Shutdown("Init failure"), this.ErrorHandlerFactory),
                    new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.SelectServiceConnection), x =>
                    {
                        EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo());
                    }, this.ErrorHandlerFactory)
                };
                // The dialog text comes from the failed ConditionInfo.
                new DialogMultiButtonVM(this, ExceptionHelper.DisplayStringForConditionInfo(results.Result), choices).Launch();
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The handler detaches from both events first, so a channel that raises both Faulted and
        /// Closed is handled only once. ServiceInterface is set to null before
        /// LogoutExecute(false), which turns its `ServiceInterface?.AdminLogOut()` into a no-op
        /// instead of a call on the dead channel. The login prompt is skipped there because a
        /// successful reconnect calls ShowLogIn itself.
        /// </summary>
        private void OnChannelClosedOrFaulted(object sender, EventArgs e)
        {
            Log.Write("Detected closed/faulted channel");
            ((ICommunicationObject)this.ServiceInterface).Closed -= this.OnChannelClosedOrFaulted;
            ((ICommunicationObject)this.ServiceInterface).Faulted -= this.OnChannelClosedOrFaulted;
            this.ServiceInterface = null;
            LogoutExecute(false);
            SyncDbBackground(true);
        }

        /// <summary>
        /// The channel handlers are detached before the channels are closed. Otherwise Close would
        /// raise Closed, run OnChannelClosedOrFaulted and start a reconnect during teardown.
        /// </summary>
        public override void Dispose()
        {
            Log.Write("Disposing");
            if (ServiceInterface != null)
            {
                if(this.ServiceInterface is ICommunicationObject communicationObject)
                {
                    communicationObject.Closed -= this.OnChannelClosedOrFaulted;
                    communicationObject.Faulted -= this.OnChannelClosedOrFaulted;
                }
            }
            EventManager.GetEvent<AdminPreferencesUpdateEvent>().Unsubscribe(OnAdminPreferencesUpdate);
            EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(this.OnEmployeeUpdate);
            if (this.mAdminSessionLogoutMonitor != null)
            {
                this.mAdminSessionLogoutMonitor.InactivityTimeoutEvent -= this.OnInactivityTimeoutEvent;
                this.mAdminSessionLogoutMonitor.Dispose();
                this.mAdminSessionLogoutMonitor = null;
            }
            // If one listener throws, the exception is logged and the remaining listeners in the
            // loop are skipped, but the channel close below still runs.
            try
            {
                foreach (var scanner in mListenerList)
                {
                    scanner.Dispose();
                }

                mListenerList.Clear();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // WCF Close throws on a faulted channel. The catch logs the exception and keeps
            // base.Dispose reachable.
            try
            {
                (this.ServiceInterface as ICommunicationObject)?.Close();
                (this.StreamInterface as ICommunicationObject)?.Close();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            base.Dispose();
        }

        /// <summary>
        /// The mode is null on the first login. After a logout, LogoutExecute passes the
        /// authentication mode it read from the database.
        /// </summary>
        private void ShowLogIn(AuthenticationMode? mode = null)
        {
            Log.Write("Prompting for user log in");
            new LoginOverlayVM(this, this.ErrorHandlerFactory.Get<string>(this.LogInCallback, ConditionLocations.AdminLoginOverlay), mode: mode).Launch();
        }

        /// <summary>
        /// The log is flushed before shutdown so that the reason line is written to disk.
        /// </summary>
        private void Shutdown(string reasonForLog)
        {
            Log.Write("Shutdown: " + reasonForLog);
            Log.Flush();
            ThreadHelper.ShutdownApplication(false);
        }

        /// <summary>
        /// This method is static because it runs inside the base constructor call. It sets the
        /// global DalFactory.SQLEngine to SQLite before any connection string exists. It returns
        /// either an in-memory database or a file database named "AdminClient".
        /// </summary>
        private static DbConnectionStringBuilder GetDbConnectionString(AdminPreferences preferences)
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;

            if (preferences.StoreDatabaseInMemory)
            {
                return DalFactory.CreateSqliteInMemoryDatabaseConnectionString();
            }
            return DalFactory.CreateSqliteFileDatabaseConnectionString("AdminClient");
        }

        #endregion

        #region Constructor
        /// <summary>
        /// OnAdminPreferencesUpdate is called directly with the initial preferences, which seeds
        /// the default language and printers before the method is subscribed to later updates.
        /// FileTypesLocator is pointed at the selected service host and port.
        /// </summary>
        public Mediator(AdminServiceConnectionInfo serviceConnectInfo, AdminPreferences preferences, Mutex mutex) : base(GuiTypes.AdminClient, GetDbConnectionString(preferences), mutex, false)
        {
            OnAdminPreferencesUpdate(preferences);
            this.SelectedLanguage = preferences.Language;
            mInMemoryDatabase = preferences.StoreDatabaseInMemory;
            EventManager.GetEvent<AdminPreferencesUpdateEvent>().Subscribe(OnAdminPreferencesUpdate);
            EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(this.OnEmployeeUpdate);
            this.mServiceConnectionInfo = serviceConnectInfo;
            FileTypesLocator.ConfigForAdminClient(serviceConnectInfo.ComputerName, serviceConnectInfo.Port);

            this.CurrentEmployeeIdCardVM = new EmployeeIdCardVM(this);
            
            // Each command runs inside AdvancedCommand with this mediator's error handler factory.
            // Exceptions are reported through an overlay under the given ConditionLocations key.
            UpdateCurrentLocationCommand = new AdvancedCommand(this.ErrorHandlerFactory, ConditionLocations.Mediator_ExecuteUpdateCurrentLocation, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = o =>
                {
                    ExecuteUpdateCurrentLocation();
                },
                CanExecuteDelegate = o =>
                {
                    return CanExecuteUpdateCurrentLocation();
                }
            };

            HotLinkCommand = new AdvancedCommand(this.ErrorHandlerFactory, ConditionLocations.Mediator_ExecuteHotLink, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = o =>
                {
                    return HotLinkCanExecute();
                },
                ExecuteDelegate = HotLinkExecute
            };

            LogoutCommand = new AdvancedCommand(this.ErrorHandlerFactory, ConditionLocations.Mediator_ExecuteLogout, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = o =>
                {
                    return LogoutCanExecute();
                },
                ExecuteDelegate = o =>
                {
                    this.LogoutExecute(true);
                }
            };
        }
        #endregion
        #region InactivityTimeout
        /// <summary>
        /// Pending changes on the current tab are cleared first, because LogoutCanExecute returns
        /// false while IsChanged is true. Open overlays are then closed with the Logout finish
        /// type, and logout runs with a login prompt afterwards, so an unattended edit does not
        /// keep the session open.
        /// </summary>
        private void OnInactivityTimeoutEvent()
        {
            EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SessionTimeExpired));

            if (this.mCurrentScreenManager?.IsChanged == true)
            {
                this.mCurrentScreenManager.ClearChanges();
            }
            this.Overlay?.ClearAllOverlays(OverlayFinishTypes.Logout);

            if (this.LogoutCommand.CanExecute(null))
            {
                this.LogoutCommand.Execute(null);
            }
        }
        #endregion
        /// <summary>
        /// The printer list is replaced, not merged. A preferences object with null Printers leaves
        /// the list empty.
        /// </summary>
        private void OnAdminPreferencesUpdate(AdminPreferences preferences)
        {
            mDefaultLanguage = preferences.Language;
            Printers.Clear();
            if (preferences.Printers != null)
            {
                Printers.AddRange(preferences.Printers);
            }
        }

        /// <summary>
        /// Only an update for the logged-in employee's id refreshes the email, and other ids are
        /// ignored. If the employee is no longer found, Email becomes null.
        /// </summary>
        private void OnEmployeeUpdate(int empId)
        {
            if (this.CurrentEmployee?.Id == empId)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(this.DbConnectionString))
                {
                    conn.Open();
                    var emailGetter = new WcfEmployeeGetter(conn);
                    this.CurrentEmployee.Email = emailGetter.GetByPrimaryKey(empId)?.Email;
                }
            }
        }

        /// <summary>
        /// A null, empty or whitespace user name is treated as a cancelled login and shuts the
        /// application down. Otherwise the license check runs behind a wait overlay: success
        /// continues to CompleteLogin under the error handler, and failure shuts down.
        /// </summary>
        private void LogInCallback(string userName)
        {
            if (String.IsNullOrWhiteSpace(userName))
            {
                this.Shutdown("Login cancelled");
                return;
            }

            Log.Write("User " + userName + " authenticated; verifying license");
            new PleaseWaitVM(() =>
                LicenseCheck.Check(
                        this,
                        ErrorHandlerFactory.Get(() => this.CompleteLogin(userName), ConditionLocations.AdminLoginCompleteLogin),
                        () => this.Shutdown("license check")),
                    GUIStrings.Verifying + ": " + GUIStrings.License,
                    this, ConditionLocations.InstallLicenseConfigurationLogIn)
                .Launch();
        }

        /// <summary>
        /// The employee's id is looked up by user name, the full record is loaded, and the home
        /// location is used only if ProfileCheck accepts it for that employee. If it is not
        /// accepted, a location picker is shown, and login finishes in OnLoginNewLocationPicked
        /// instead of here.
        /// </summary>
        private void CompleteLogin(string userName)
        {
            Log.Write("Logging in username " + userName);

            WcfEmployee newEmployee = null;
            WcfLocation newLocation = null;
            using (DbConnection conn = DalFactory.GetDbConnection(this.DbConnectionString))
            {
                conn.Open();
                var employeeDb = new EmployeeDb(conn, false);
                int empId = employeeDb.GetIdForUserName(userName);
                newEmployee = employeeDb.GetById(empId);

                var locationTreeDb = new LocationTreeDb(conn);
                if (locationTreeDb.ProfileCheck(empId, newEmployee.HomeLocationId))
                {
                    var locationGetter = new WcfLocationGetter(conn);
                    newLocation = locationGetter.GetByPrimaryKey(newEmployee.HomeLocationId);
                }
            }

            if (newLocation == null)
            {
                new LocationTreePickerOverlayVM(this, GUIStrings.SelectCurrentLocation, null, this.ErrorHandlerFactory.Get<LocationTreeDisplay>(x => this.OnLoginNewLocationPicked(x, newEmployee), ConditionLocations.mediator_locationPickerLogin), newEmployee.Id).Launch();
            }
            else
            { 
                CompleteLogIn(newEmployee, newLocation);
            }
        }

        /// <summary>
        /// Both the login path and the picker path end here, so the location and employee are
        /// always set together.
        /// </summary>
        private void CompleteLogIn(WcfEmployee newEmployee, WcfLocation newLocation)
        {
            this.SetCurrentLocation(newLocation);
            SetCurrentEmployee(newEmployee);
        }

        /// <summary>
        /// A null selection means the picker was cancelled. That ends the login attempt with a
        /// logout and a fresh login prompt, and no employee is set.
        /// </summary>
        private void OnLoginNewLocationPicked(LocationTreeDisplay selectedLocation, WcfEmployee newEmployee)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(this.DbConnectionString))
            {
                conn.Open();
                if (selectedLocation == null)
                {
                    LogoutExecute(true);
                    return;
                }

                var locationGetter = new WcfLocationGetter(conn);
                var newLocation = locationGetter.GetByPrimaryKey(selectedLocation.Id);
                CompleteLogIn(newEmployee, newLocation);
            }
        }

        /// <summary>
        /// Unlike the login picker, this picker is not given an employee id. Its result goes to
        /// OnNewLocationPicked.
        /// </summary>
        private void ExecuteUpdateCurrentLocation()
        {
            new LocationTreePickerOverlayVM(this, GUIStrings.SelectCurrentLocation, null, this.ErrorHandlerFactory.Get<LocationTreeDisplay>(this.OnNewLocationPicked, ConditionLocations.mediator_locationPickerLogin)).Launch();
        }

        /// <summary>
        /// Changing location is allowed when no tab is shown, and otherwise only when the shown tab
        /// has no unsaved changes.
        /// </summary>
        private bool CanExecuteUpdateCurrentLocation()
        {
            if (CurrentScreenManager == null)
            {
                return true;
            }

            return !CurrentScreenManager.IsChanged;
        }

        private bool HotLinkCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Data of any type other than HotLinkCommandData is ignored. When both parts are present,
        /// the mass tool edit is launched and executed before the navigation request is published.
        /// </summary>
        private void HotLinkExecute(object data)
        {
            if (data is HotLinkCommandData cast)
            {
                if(cast.EditOperation != null)
                {
                    var updateData = MassToolEditFactory.GetMassToolEditUpdater(cast.EditOperation, this, -1);
                    updateData.Launch();
                    updateData.Execute();
                }
                if (cast.NavigationOperation != null)
                {
                    EventManager.GetEvent<HotLinkRequestEvent>().Publish(cast.NavigationOperation);
                }
            }
        }

        /// <summary>
        /// Logout is refused while nobody is logged in, and while the current tab holds unsaved
        /// changes.
        /// </summary>
        private bool LogoutCanExecute()
        {
            if (!IsEmployeeLoggedIn || CurrentScreenManager?.IsChanged == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overlays are cleared and managers disposed first. The session then switches to the
        /// locked placeholder employee and location, and the service is told about the logout, with
        /// any failure handled by the wrapper. The authentication mode is read from the local
        /// database. In CurrentWindowsUser mode the application shuts down instead of showing the
        /// login overlay.
        /// </summary>
        private void LogoutExecute(bool showLoginAfter)
        {
            this.Overlay?.ClearAllOverlays(OverlayFinishTypes.Logout);
            ResetManagers();
            SetCurrentEmployee(EmployeeDefaults.EmployeeLocked);
            SetCurrentLocation(EmployeeDefaults.LocationLocked);
            ServiceOperationWrapper.TryServiceOp_Exception(this, ConditionLocations.AdminLogOut, () => this.ServiceInterface?.AdminLogOut());
            if (showLoginAfter)
            {
                AuthenticationMode mode;
                using (DbConnection conn = DalFactory.GetDbConnection(this.DbConnectionString))
                {
                    conn.Open();
                    var adminInfoGetter = new ServiceParametersDb(conn);
                    mode = adminInfoGetter.GetAuthenticationParams().Mode;
                }
                if (mode == AuthenticationMode.CurrentWindowsUser)
                {
                    Shutdown("Current Windows User Logout");
                }
                else
                {
                    ShowLogIn(mode);
                }
            }
        }

        /// <summary>
        /// A null selection means the picker was cancelled, and the current location stays as it
        /// was.
        /// </summary>
        private void OnNewLocationPicked(LocationTreeDisplay obj)
        {
            WcfLocation newLocation;
            using (DbConnection conn = DalFactory.GetDbConnection(this.DbConnectionString))
            {
                conn.Open();

                if (obj == null)
                {
                    return;
                }

                var locationGetter = new WcfLocationGetter(conn);
                newLocation = locationGetter.GetByPrimaryKey(obj.Id);
            }

            this.SetCurrentLocation(newLocation);
        }

        /// <summary>
        /// Every manager that was created is disposed and its field set to null. ToolStatesManager
        /// is cleared through its property so that its change notification fires.
        /// </summary>
        private void ResetManagers()
        {
            if (this.mLocationsManager != null)
            {
                this.mLocationsManager.Dispose();
                this.mLocationsManager = null;
            }
            if (this.mMasterToolsManager != null)
            {
                this.mMasterToolsManager.Dispose();
                this.mMasterToolsManager = null;
            }
            if(this.mToolStatesManager != null)
            {
                this.mToolStatesManager.Dispose();
                this.ToolStatesManager = null;
            }
            if (this.mEmployeesManager != null)
            {
                this.mEmployeesManager.Dispose();
                this.mEmployeesManager = null;
            }
            if (this.mGroupsManager != null)
            {
                this.mGroupsManager.Dispose();
                this.mGroupsManager = null;
            }
            if (this.mHistoryManager != null)
            {
                this.mHistoryManager.Dispose();
                this.mHistoryManager = null;
            }
            if (this.mSettingsManager != null)
            {
                this.mSettingsManager.Dispose();
                this.mSettingsManager = null;
            }
            if (this.mVerificationsManager != null)
            {
                this.mVerificationsManager.Dispose();
                this.mVerificationsManager = null;
            }
            if(this.mWidgetManager != null)
            {
                this.mWidgetManager.Dispose();
                this.mWidgetManager = null;
            }
            if (this.mReportsManager != null)
            {
                this.mReportsManager.Dispose();
                this.mReportsManager = null;
            }
        }
        /// <summary>
        /// Adds the install type to the log rollover details. It is based on whether
        /// LocalUserData.txt exists in the current directory.
        /// </summary>
        protected override void AddLogRolloverDetails(StringBuilder logInfo)
        {
            base.AddLogRolloverDetails(logInfo);
            logInfo.AppendLine(IsLocalUserInstall ? "Local user install" : "All users install");
        }
    }

    /// <summary>
    /// Carries a MediatorInitializer result to OnInitializeResult. The connection fields are read
    /// only when Result is Success, and ScannerInterfaces may be null.
    /// </summary>
    public class AdminMediatorServiceResults
    {
        public ConditionInfo Result;
        public WcfAdminConnectionInfo ConnectionInfo;
        public IAdminClientService ServiceInterface;
        public IFileStreamService StreamInterface;
        public List<IDisposable> ScannerInterfaces;
    }

}
