/*
 * Acts as the device application's central hub, holding configuration, the logged-in and session
 * employees, locations, event-log context and the connection to the service. The constructor logs
 * startup details, subscribes to event-aggregator events and the Windows session-ending event, and
 * builds the sound manager, overlay and ID card view models. Initialize must be called afterwards.
 * It stops at a message overlay when the mutex is missing or initialization failed. Otherwise it
 * either starts new-device setup, or loads location data from the local database and then creates
 * the hardware layer, service connection and monitors. Login and logout go through
 * SetCurrentEmployee, StartSession and EndSession, which update EventInfo, save event logs and
 * publish events. Dispose releases the services and removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Common;
using Microsoft.Win32;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using static ToolControlDevice.Events;
using static ToolControlSystem.Events;
using ToolControlDevice.Login;
using ToolControlDevice.Printer;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.History;
using ToolControlGUI.Licensing;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.UserDefinedFields;
using ToolControlOperations;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice {
    public class Mediator : NotifyPropertyChangedBase, IDeviceInfo, IDisplayManagerInfo, IMediator {
        /// <summary>
        /// When this is non-null, Initialize shows it in an overlay whose callback requests a
        /// forced shutdown, and the rest of initialization is skipped.
        /// </summary>
        private readonly string mInitializationErrorMessage;

#region Recurring Initialized Services

        /// <summary>
        /// These stay null until created. The sound manager is created in the constructor and the
        /// login scan manager early in Initialize. The others are created only on the non-setup
        /// branch of Initialize, so every user of them, including Dispose, must allow for null.
        /// </summary>
        private SoundManager mSoundManager;
        private LogInScanManager mLogInScanManager;

        private DeviceServiceConnectionManager mServiceConnectionManager;
        private MaintenanceMonitor mMaintenanceMonitor;
        private PastDueMonitor mPastDueIssuedToolMonitor;
        private DateChangeMonitor mDateChangeMonitor;
        private AndonLightMonitor mAndonLightMonitor;

#endregion Recurring Initialized Services

#region Constructors and Initialization

        /// <summary>
        /// Statement order matters here. GuiType reads DeviceParameters, so the license refresh,
        /// the overlay and the employee card must come after DeviceParameters is assigned. The
        /// license refresh runs while mAndonLightMonitor is still null, so at this point it only
        /// sets the flag and changes no light.
        /// </summary>
        public Mediator(InitializeResults initResults, Mutex mutex) {
            this.Mutex = mutex;
            this.ErrorHandlerFactory = new ErrorHandlerFactory(this);

            Log.LogRolloverEvent += this.OnLogRollOver;
            Log.Write(initResults.LogInfo());

            try {
                foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                    if (drive.DriveType == DriveType.Fixed) {
                        // Casting to double avoids integer division, which would give 0. For
                        // example, 50 GB free of 200 GB is logged as 25.0%.
                        Log.Write($"Drive info: {drive.Name} space available {drive.AvailableFreeSpace}/{drive.TotalSize} {(double)drive.AvailableFreeSpace / (double)drive.TotalSize * 100:0.0}%");
                    }
                }
            } catch (Exception e) {
                // A failure here is only logged, and construction continues.
                Log.Write(Log.Type.Contact, $"Failed to get DriveInfo: {e}");
            }

            this.EventManager.GetEvent<ShutdownRequestEvent>().Subscribe(this.OnShutdownRequest);
            // SystemEvents is static and keeps a reference to this handler until Dispose removes
            // it.
            SystemEvents.SessionEnding += this.OnWindowsSessionEnding;

            this.DbConnectionString = initResults.DbConnectionString;
            this.CustomizationOptions = new CustomizationManager(this, CustomizationManager.RefreshOptions.Database);
            // The second argument is true only when no database connection string was supplied.
            this.UserDefinedFieldCache = new UserDefinedFieldCacheManager(this, this.DbConnectionString == null);
            this.mInitializationErrorMessage = initResults.UserMessage;
            this.DeviceConfig = initResults.Config;
            this.DeviceParameters = initResults.Parameters;
            // Setting SelectedLanguage runs its setter, which calls
            // Application.Current.Dispatcher. A WPF Application must therefore already exist when
            // this object is constructed.
            this.SelectedLanguage = this.DeviceConfig.Language;
            // mDefaultLanguage is the fallback used whenever no employee language applies.
            // OnLocationUpdated replaces it when the location config changes.
            this.mDefaultLanguage = this.DeviceConfig.Language;

            // This fills Printers from the stored device parameters, so the list matches the saved
            // configuration from the start.
            DevicePrintersEditorVM.UpdatePrintersList(this.DeviceParameters, this.Printers);
            this.EventManager.GetEvent<PrintersUpdateEvent>().Subscribe(this.OnPrintersUpdated);

            this.RefreshAdvancedFeaturesIsLicensed();

            this.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(this.OnLocationUpdated);
            this.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(this.OnServiceParametersUpdated);
            this.EventManager.GetEvent<DateChangedEvent>().Subscribe(this.OnDateChanged);
            this.EventManager.GetEvent<LicenseRefreshedEvent>().Subscribe(this.OnLicenseRefreshed);

            // The nag flag starts as on only when the alert level is Continuous, which matches the
            // logged-out state. SetCurrentEmployee changes it on each login and logout.
            this.mSoundManager = new SoundManager(this, @"en\Wavs", this.DeviceConfig.AudioAlertLevel == AudioAlertLevel.Continuous);
            this.Overlay = new OverlayManager(this.EventManager, this.GuiType);
            // Only the PowerTool GUI type gets the attendant image resource for the current
            // employee card. The session card never gets one.
            this.CurrentEmployeeIdCardVM = (this.GuiType == GuiTypes.PowerTool)
                ? new EmployeeIdCardVM(this, Application.Current.FindResource("Attendant_Image") as BitmapImage)
                : new EmployeeIdCardVM(this);
            this.SessionEmployeeIdCardVM = new EmployeeIdCardVM(this);
            this.LocationIdCardVM = new WorkLocationIdCardVM(this);
        }

        /// <summary>
        /// The property always exposes the same list instance. UpdatePrintersList fills it, and
        /// this class never replaces it.
        /// </summary>
        public List<PrinterConfig> Printers { get; } = new List<PrinterConfig>();
        /// <summary>
        /// The edited list is written into DeviceParameters first, and Printers is then rebuilt
        /// from those parameters. The exposed list therefore always reflects what the parameters
        /// hold.
        /// </summary>
        private void OnPrintersUpdated(List<PrinterConfig> printers)
        {
            DevicePrintersEditorVM.UpdateDeviceParameters(printers, this.DeviceParameters);
            DevicePrintersEditorVM.UpdatePrintersList(this.DeviceParameters, this.Printers);
        }

        private void OnLicenseRefreshed(object obj) {
            this.RefreshAdvancedFeaturesIsLicensed();
        }

        private void OnServiceParametersUpdated(WcfServiceParameters obj)
        {
        }

        /// <summary>
        /// Setting Cancel asks Windows to cancel the logoff or shutdown. The exit is then routed
        /// through the application's own shutdown path in Exit mode, so the usual shutdown handling
        /// takes place.
        /// </summary>
        private void OnWindowsSessionEnding(object sender, SessionEndingEventArgs e) {
            Log.Write($"Received windows session ending message, reason = {e.Reason}");
            e.Cancel = true;
            this.OnShutdownRequest(new ShutdownRequestInfo(ShutdownTypes.Exit, "Windows session ending"));
        }

        /// <summary>
        /// A null mutex means the single-instance lock was not acquired. The overlay callback then
        /// disposes this object and shuts the WPF application down, and nothing else is
        /// initialized.
        /// </summary>
        public void Initialize() {
            if (this.Mutex == null) {
                this.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(GUIStrings.InstanceAlreadyRunning, this, () => {
                    Log.Write("Failed to acquire mutex, shutting down");
                    this.Dispose();
                    Application.Current.Shutdown();
                }));
                return;
            }

            // The login scan manager is created before the initialization-error check, so it
            // exists, and Dispose releases it, even when the error path returns early.
            this.mLogInScanManager = new LogInScanManager(this, this.DeviceParameters);

            if (this.mInitializationErrorMessage != null) {
                this.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(this.mInitializationErrorMessage, this, () => this.OnShutdownRequest(new ShutdownRequestInfo(ShutdownTypes.ForcedShutdown, "Initialization error"))));
                return;
            }

            // check for new deviceSetup
            var firstTimeSetup = new NewDeviceSetup(this);
            // On the setup branch, no hardware layer, service connection or monitor is created.
            // DeviceLocation, Device and EventInfo also stay unset, so ServiceInterface returns
            // null and any code that uses them must wait until setup has finished.
            if (firstTimeSetup.RequiresSetup()) {
                Log.Write(Log.Type.Normal, "New Device setup required.");
                firstTimeSetup.StartSetupProcess();
            } else {
                // This must run before the Andon light monitor is created, because it sets
                // DeviceLocation, which that constructor reads. It also creates EventInfo, which
                // the session methods depend on.
                this.PostSerialNumberValidateInitLoad();

                this.HardwareLayer = DeviceStateManagerFactory.GetHardwareLayer(this, this.DeviceParameters);
                // HardwareLayer's setter raises no notification, so bindings are told about the
                // change explicitly.
                this.OnPropertyChanged(nameof(this.HardwareLayer));

                this.mServiceConnectionManager = new DeviceServiceConnectionManager(this.DeviceParameters.SerialNumber, this.DeviceParameters.ServiceUrl, this.DeviceParameters.ServicePort, this.DeviceParameters.ServiceUseHttps, this, true);
                this.mDateChangeMonitor = new DateChangeMonitor(this.EventManager);
                this.mMaintenanceMonitor = new MaintenanceMonitor(this);
                this.mPastDueIssuedToolMonitor = new PastDueMonitor(this);

                // The monitor receives the licence state once, at creation. Later licence changes
                // reach it only through the Set and Clear calls in
                // RefreshAdvancedFeaturesIsLicensed.
                this.mAndonLightMonitor = new AndonLightMonitor(this, this.DeviceLocation.Id, this.AdvancedFeaturesEnabled);
                this.mAndonLightMonitor.Init();
            }
        }

        /// <summary>
        /// LoadCurrentLocationInfo has to run first, because it creates EventInfo and the next two
        /// steps build log events from it. All three steps run inside the error handler for this
        /// condition location.
        /// </summary>
        public void PostSerialNumberValidateInitLoad() {
            this.ErrorHandlerFactory.Get(() => {
                this.LoadCurrentLocationInfo();
                this.CheckForProperShutdown();
                this.SaveEventLogToDatabase(PowerLogBuilder.Started(this.EventInfo));
            }, ConditionLocations.MediatorPostSerialNumberValidateInitLoad).Invoke();
        }

        /// <summary>
        /// A false flag at startup means the previous run never marked a proper shutdown, so a
        /// FailedImproper event is logged. The flag is then cleared in memory and in the database.
        /// It stays false for this run until something sets it back to true, so a crash before that
        /// point is reported on the next start.
        /// </summary>
        private void CheckForProperShutdown() {
            this.ErrorHandlerFactory.Get(() => {
                if (!this.DeviceParameters.ProperShutdown) {
                    Log.Write(Log.Type.Normal, "Improper shutdown detected.");
                    var properShutdownFailedEvent = PowerLogBuilder.FailedImproper(this.EventInfo, null);
                    this.SaveEventLogToDatabase(properShutdownFailedEvent);
                }

                this.DeviceParameters.ProperShutdown = false;
                using (var connection = DalFactory.GetDbConnection(this.DbConnectionString)) {
                    connection.Open();
                    new DeviceParametersDb(connection).UpdateSingleParameter(ParameterNamesDevice.ProperShutdown, null, null, null, null, false, false);
                }
            }, ConditionLocations.MediatorCheckForProperShutdown).Invoke();
        }

        /// <summary>
        /// The published id is not used. The applied config is always re-read for DeviceLocation.
        /// The new language becomes the default, but the selected language changes only when nobody
        /// is logged in, so a logged-in employee keeps their own language.
        /// </summary>
        private void OnLocationUpdated(int updatedId) {
            WcfConfig config;
            using (var connection = DalFactory.GetDbConnection(this.DbConnectionString)) {
                connection.Open();

                config = new LocationTreeDb(connection).GetAppliedConfigForLocationId(this.DeviceLocation.Id);
            }

            this.mDefaultLanguage = config.Language;
            if (!this.IsEmployeeLoggedIn) {
                this.SetSelectedLanguage(this.mDefaultLanguage);
            }
            //reload config.
            this.DeviceConfig = config;
        }

        /// <summary>
        /// The null checks release each optional service once and null it. A second call therefore
        /// skips those services, while CustomizationOptions.Dispose and the unsubscribe calls run
        /// again. The log is flushed last, after the rollover handler has been removed.
        /// </summary>
        public void Dispose() {
            SystemEvents.SessionEnding -= this.OnWindowsSessionEnding;

            if (this.HardwareLayer != null) {
                this.HardwareLayer.Dispose();
                this.HardwareLayer = null;
            }

            if (this.mSoundManager != null) {
                this.mSoundManager.Dispose();
                this.mSoundManager = null;
            }

            if (this.mLogInScanManager != null) {
                this.mLogInScanManager.Dispose();
                this.mLogInScanManager = null;
            }

            if (this.mServiceConnectionManager != null) {
                this.mServiceConnectionManager.Dispose();
                this.mServiceConnectionManager = null;
            }

            if (this.mMaintenanceMonitor != null) {
                this.mMaintenanceMonitor.Dispose();
                this.mMaintenanceMonitor = null;
            }

            if (this.mPastDueIssuedToolMonitor != null) {
                this.mPastDueIssuedToolMonitor.Dispose();
                this.mPastDueIssuedToolMonitor = null;
            }

            if (this.mDateChangeMonitor != null) {
                this.mDateChangeMonitor.Dispose();
                this.mDateChangeMonitor = null;
            }

            if (this.mAndonLightMonitor != null) {
                this.mAndonLightMonitor.Dispose();
                this.mAndonLightMonitor = null;
            }

            this.CustomizationOptions.Dispose();

            if (this.Overlay != null) {
                this.Overlay.Dispose();
                this.Overlay = null;
            }

            this.EventManager.GetEvent<PrintersUpdateEvent>().Unsubscribe(this.OnPrintersUpdated);
            this.EventManager.GetEvent<ShutdownRequestEvent>().Unsubscribe(this.OnShutdownRequest);
            this.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(this.OnLocationUpdated);
            this.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(this.OnServiceParametersUpdated);
            this.EventManager.GetEvent<DateChangedEvent>().Unsubscribe(this.OnDateChanged);
            this.EventManager.GetEvent<LicenseRefreshedEvent>().Unsubscribe(this.OnLicenseRefreshed);

            Log.LogRolloverEvent -= this.OnLogRollOver;
            Log.Flush();
        }

#endregion Constructors and Initialization

#region Project Specific Components

        /// <summary>
        /// Because this is created in a field initializer, it already exists when the constructor
        /// body subscribes to events.
        /// </summary>
        public Microsoft.Practices.Composite.Events.IEventAggregator EventManager { get; } = new Microsoft.Practices.Composite.Events.EventAggregator();

        public Mutex Mutex { get; }
        /// <summary>
        /// This is derived from HardwareConfig on every read. Only that single PowerTool hardware
        /// type maps to PowerTool and only ToolCrib maps to ToolCrib. Every other hardware type
        /// falls back to Device.
        /// </summary>
        public GuiTypes GuiType => this.DeviceParameters.HardwareConfig == DeviceHardwareTypes.PowerToolMeasureAndPositionZPlusBoltTrackerExternalLightsColumns ? GuiTypes.PowerTool
            : this.DeviceParameters.HardwareConfig == DeviceHardwareTypes.ToolCrib ? GuiTypes.ToolCrib : GuiTypes.Device;
        public IErrorHandlerFactory ErrorHandlerFactory { get; }

        /// <summary>
        /// This is null when initialization supplied no connection string, as the
        /// UserDefinedFieldCache flag in the constructor reflects.
        /// </summary>
        public DbConnectionStringBuilder DbConnectionString { get; }
        public CustomizationManager CustomizationOptions { get; }
        public UserDefinedFieldCacheManager UserDefinedFieldCache { get; }
        public string SystemIdentifier => this.DeviceParameters?.SerialNumber;
        /// <summary>
        /// Comparing with true turns a null overlay manager into false.
        /// </summary>
        public bool IsOverlayShowing(AbstractOverlayVM ignoredOverlay = null) => this.Overlay?.IsOverlayShowing(ignoredOverlay) == true;
        public IAbstractToolInventoryListVM ToolListManager => this.HardwareLayer?.ToolListManager;

        /// <summary>
        /// This returns null both before the connection manager exists and while it is
        /// disconnected, so callers must check for null on each use. StreamInterface below follows
        /// the same rule.
        /// </summary>
        public IAdminClientService ServiceInterface => this.mServiceConnectionManager == null
            ? null
            : this.mServiceConnectionManager.IsConnected
                ? this.mServiceConnectionManager.DeviceService
                : null;

        public IFileStreamService StreamInterface => this.mServiceConnectionManager == null
            ? null
            : this.mServiceConnectionManager.IsConnected
                ? this.mServiceConnectionManager.StreamService
                : null;

        private void OnDateChanged(object obj) {
            this.RefreshAdvancedFeaturesIsLicensed();
        }

        #endregion Project Specific Components

#region Dynamic Information

        /// <summary>
        /// A missing hardware layer or overlay counts as having no unsaved changes. Either one
        /// reporting changes makes the result true.
        /// </summary>
        public bool AreThereUnsavedChanges() {
            return this.HardwareLayer?.AreThereUnsavedChanges() == true
                   || this.Overlay?.IsChanged == true;
        }

        /// <summary>
        /// IsEmployeeLoggedIn is derived from this value, so its change is raised here as well, and
        /// the ID card is updated before listeners are notified.
        /// </summary>
        public WcfEmployee CurrentEmployee
        {
            get => this.mCurrentEmployee;
            private set
            {
                if (value != this.mCurrentEmployee)
                {
                    this.mCurrentEmployee = value;
                    this.CurrentEmployeeIdCardVM.ChangeSelection(this.mCurrentEmployee);
                    this.OnPropertyChanged(nameof(this.CurrentEmployee));
                    this.OnPropertyChanged(nameof(this.IsEmployeeLoggedIn));
                }
            }
        }

        /// <summary>
        /// The locked placeholder, which is also the initial value, counts as logged out. Only its
        /// Id is compared, so any employee object with that Id is treated as locked.
        /// </summary>
        public bool IsEmployeeLoggedIn => this.CurrentEmployee != null && this.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;
        private WcfEmployee mCurrentEmployee = EmployeeDefaults.EmployeeLocked;
        /// <summary>
        /// This is the employee of the active session, set by StartSession and reset to the locked
        /// placeholder by EndSession. CurrentEmployee is changed separately, through
        /// SetCurrentEmployee.
        /// </summary>
        public WcfEmployee SessionEmployee
        {
            get => this.mSessionEmployee;
            private set
            {
                if (value != this.mSessionEmployee)
                {
                    this.mSessionEmployee = value;
                    this.SessionEmployeeIdCardVM.ChangeSelection(this.mSessionEmployee);
                    this.OnPropertyChanged(nameof(this.SessionEmployee));
                }
            }
        }
        private WcfEmployee mSessionEmployee = EmployeeDefaults.EmployeeLocked;

        public WcfLocation CurrentLocation
        {
            get => this.mCurrentLocation;
            set
            {
                if (value == this.mCurrentLocation) return;
                this.mCurrentLocation = value;
                this.OnPropertyChanged(nameof(this.CurrentLocation));
            }
        }

        public WcfLocation WorkLocation
        {
            get => mWorkLocation;
            private set
            {
                if (mWorkLocation == value) return;
                this.mWorkLocation = value;
                this.OnPropertyChanged(nameof(this.WorkLocation));
            }
        }
        private WcfLocation mWorkLocation = null;

        public WcfLocationGeneric LocationGeneric
        {
            get => mLocationGeneric;
            private set
            {
                if (mLocationGeneric == value) return;
                this.mLocationGeneric = value;
                this.OnPropertyChanged(nameof(this.LocationGeneric));
            }
        }
        private WcfLocationGeneric mLocationGeneric = null;

        public WcfLocation DeviceLocation
        {
            get => this.mDeviceLocation;
            set
            {
                if (value == this.mDeviceLocation) return;
                this.mDeviceLocation = value;
                this.OnPropertyChanged(nameof(this.DeviceLocation));
            }
        }

        public WcfDbConnectionInfo DbConnectionInfo { get; private set; }
        public WcfServiceInfo ServiceInfo { get; private set; }

        /// <summary>
        /// A null argument restores the location's default language.
        /// </summary>
        public void SetSelectedLanguage(Languages? language) {
            this.SelectedLanguage = language ?? this.mDefaultLanguage;
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous. The culture is therefore switched and
        /// CultureChangedEvent published on the UI thread, and a caller on another thread blocks
        /// until that is done. Setting the same language again does nothing.
        /// </summary>
        public Languages SelectedLanguage {
            get => this.mSelectedLanguage;
            private set {
                if (this.mSelectedLanguage != value) {
                    this.mSelectedLanguage = value;
                    Log.Write($"Changing selected language to {value}");
                    Application.Current.Dispatcher.Invoke(() => {
                        CultureManager.SetGuiCulture(this.mSelectedLanguage);
                        this.EventManager.GetEvent<CultureChangedEvent>().Publish(value);
                    });
                }
            }
        }

        public EventLogInfo EventInfo { get; private set; }
        private Languages mSelectedLanguage;
        private Languages mDefaultLanguage;

        public IStateManager HardwareLayer { get; private set; }

        public WcfConfig DeviceConfig { get; private set; }
        public WcfDeviceParameters DeviceParameters { get; private set; }
        public WcfDevice Device { get; private set; }

        public OverlayManager Overlay { get; private set; }

        /// <summary>
        /// This stays false until a licence read reports the customer API as enabled.
        /// </summary>
        public bool AdvancedFeaturesEnabled { get; private set; } = false;
        /// <summary>
        /// The licence's customer API flag, as RefreshAdvancedFeaturesIsLicensed reads it.
        /// </summary>
        public bool CustomerApiEnabled => this.AdvancedFeaturesEnabled;
        /// <summary>
        /// The first accepted shutdown request sets this flag, and nothing in this class resets it,
        /// so later requests are only logged.
        /// </summary>
        private bool mShuttingDown = false;
        private WcfLocation mCurrentLocation;
        private WcfLocation mDeviceLocation;

#endregion Dynamic Information

        // instance helper classes
        public EmployeeIdCardVM SessionEmployeeIdCardVM { get; }
        public EmployeeIdCardVM CurrentEmployeeIdCardVM { get; }
        public WorkLocationIdCardVM LocationIdCardVM { get; }

        /// <summary>
        /// This writes a status snapshot whenever Log raises its rollover event, so each new log
        /// file starts with the context. Every value uses null-conditional access because a
        /// rollover can happen before initialization has set those values.
        /// </summary>
        private void OnLogRollOver() {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(LogExtensions.CommonIdInfoString);
            stringBuilder.AppendLine(this.DeviceParameters?.LogInfo());
            stringBuilder.AppendLine(this.DeviceConfig?.LogInfo());
            stringBuilder.AppendLine(this.EventInfo?.LogInfo());
            stringBuilder.AppendLine($"Service {(this.mServiceConnectionManager?.IsConnected == true ? "CONNECTED" : "NOT CONNECTED")}");
            stringBuilder.AppendLine($"CurrentEmployee: {this.CurrentEmployee?.Id.ToString() ?? "(null)"}  {this.CurrentEmployee?.DisplayName}");
            stringBuilder.AppendLine($"SessionEmployee: {this.SessionEmployee?.Id.ToString() ?? "(null)"}  {this.SessionEmployee?.DisplayName}");
            stringBuilder.AppendLine($"Hardware status: {this.HardwareLayer?.CurrentStatus}");
            Log.Write(stringBuilder.ToString());
        }

        /// <summary>
        /// After this runs, EventInfo.CurrentEmployeeId is null for the locked placeholder and the
        /// employee's Id otherwise. For example, employee 42 gives 42, while logging out with the
        /// locked employee gives null. CurrentEmployeeUpdatedEvent is published last, after the
        /// employee, language, sound and EventInfo have all changed.
        /// </summary>
        public void SetCurrentEmployee(WcfEmployee currentEmployee)
        {
            this.CurrentEmployee = currentEmployee;
            // An employee without a language falls back to the location default rather than
            // keeping the previous employee's language.
            this.SelectedLanguage = currentEmployee?.Language ?? this.mDefaultLanguage;

            // Change the audio nag setting based on who is logged in.
            if (currentEmployee.Id == EmployeeDefaults.EmployeeLocked.Id) {
                // we are logged out, set to low level sound
                this.mSoundManager.ChangeNagSetting(this.DeviceConfig.AudioAlertLevel == AudioAlertLevel.Continuous);
            } else {
                // For a logged-in user, any level other than SinglePlay turns nagging on. When logged
                // out, only Continuous does.
                this.mSoundManager.ChangeNagSetting(this.DeviceConfig.AudioAlertLevel != AudioAlertLevel.SinglePlay);
            }

            //We have changed the logged-in employee.  Fire the appropriate updates.
            this.EventInfo.CurrentEmployeeId = ((currentEmployee?.Id ?? EmployeeDefaults.EmployeeLocked.Id) == EmployeeDefaults.EmployeeLocked.Id) ? null : (int?)currentEmployee.Id;

            this.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(currentEmployee);
        }

        /// <summary>
        /// The session is recorded in EventInfo before the SessionStarted log is built, so that log
        /// carries the new session's location and work order data. A missing work location shows as
        /// -1 on the location card. LogInCompleteEvent is published before the welcome sound, which
        /// announces the employee's first and last name.
        /// </summary>
        public void StartSession(LogInCompleteData logInData)
        {
            this.SessionEmployee = logInData.Employee;
            this.EventInfo.StartSession(logInData.WorkLocationParentId, logInData.WorkLocation, logInData.LocationGeneric, logInData.WorkOrder);
            this.WorkLocation = logInData.WorkLocation;
            this.LocationGeneric = logInData.LocationGeneric;
            var sessionStartEvent = AccessLogBuilder.SessionStarted(this.EventInfo, this.SessionEmployee.Id);
            this.SaveEventLogToDatabase(sessionStartEvent);
            this.LocationIdCardVM.ChangeSelection(this.WorkLocation?.Id ?? -1, this.LocationGeneric?.Id, logInData.WorkOrder);

            this.OnPropertyChanged(nameof(this.EventInfo));

            this.EventManager.GetEvent<LogInCompleteEvent>().Publish(logInData);
            this.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Welcome, $"{logInData.Employee.FirstName} {logInData.Employee.LastName}"));
        }

        /// <summary>
        /// The completion log and the pending update are written before EventInfo.EndSession clears
        /// the session data, because both read from it. SessionID.Value requires an active session
        /// and throws when it is null. CurrentEmployee is not changed here, only the session
        /// employee and the location card.
        /// </summary>
        public void EndSession(DateTime timeStamp)
        {
            var sessionCompleteEvent = AccessLogBuilder.SessionCompleted(this.EventInfo, this.SessionEmployee.Id, timeStamp);
            this.SaveEventLogToDatabase(sessionCompleteEvent);

            using (var connection = DalFactory.GetDbConnection(this.DbConnectionString)) {
                connection.Open();
                var pendingUpdateDb = new PendingUpdateDb(connection);
                var pendingUpdate = new WcfPendingUpdate(PendingUpdateTypes.SubsidiariesAccess, this.EventInfo.SessionID.Value, timeStamp) { LocationId = this.Device.InventoryLocationId };
                pendingUpdateDb.UpdateForDevice(pendingUpdate);
            }

            // clear the segment info
            this.EventInfo.EndSession();

            //set the session employee to locked
            this.SessionEmployee = EmployeeDefaults.EmployeeLocked;
            this.LocationIdCardVM.ChangeSelection(-1, null, null);

            // tell everyone we've logged out
            this.EventManager.GetEvent<LogOutCompleteEvent>().Publish(new object());

            //notify all the VMs
            this.OnPropertyChanged(nameof(this.EventInfo));
        }

        /// <summary>
        /// This only logs and disposes. Application shutdown is not triggered here.
        /// </summary>
        public void Shutdown()
        {
            Log.Write("Shutting down");
            this.Dispose();
        }

        /// <summary>
        /// Receives shutdown requests from the GUI and hands them to a ShutdownHandler, unless a shutdown is already in progress.
        /// </summary>
        private void OnShutdownRequest(ShutdownRequestInfo requestInfo)
        {
            // During a debugging session, an update-and-restart request only shows a message and
            // leaves the flag unset, so a later request can still shut down. Any other request is
            // handed to ShutdownHandler once.
            if (!this.mShuttingDown) {
                if (Debugger.IsAttached && requestInfo.ShutdownMode == ShutdownTypes.UpdateAndRestart) {
                    this.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("Software update shutdown suppressed due to debugging session", this));
                } else {
                    this.mShuttingDown = true;
                    new ShutdownHandler(this, requestInfo).Shutdown();
                }
            } else {
                Log.Write("Shutdown already in progress when " + requestInfo.LogInfo() + " request received");
            }
        }

        /// <summary>
        /// The same list is returned that was passed in, so callers can chain on it.
        /// </summary>
        public List<WcfEventLog> SaveEventLogsToDatabase(List<WcfEventLog> logs) {
            new EventLogGuiUpdater(logs).ManageUpdate(new LogInfo(this.DbConnectionString), this.EventManager, true);
            return logs;
        }

        public WcfEventLog SaveEventLogToDatabase(WcfEventLog log) {
            new EventLogGuiUpdater(new List<WcfEventLog>() { log }).ManageUpdate(new LogInfo(this.DbConnectionString), this.EventManager, true);
            return log;
        }

        /// <summary>
        /// Called from the constructor, on a licence refresh and on a date change. A null licence
        /// or any exception while reading it counts as unlicensed. The Andon Unlicensed condition
        /// is touched only when the result differs from the previous value. For example, if the
        /// previous value was true and the read throws, the result is false, so Unlicensed is set.
        /// The result is also copied into DeviceParameters when they exist.
        /// </summary>
        private void RefreshAdvancedFeaturesIsLicensed() {
            var before = this.AdvancedFeaturesEnabled;
            bool isLicensed = false;
            try
            {
                LicenseInfo licenseInfo = new LicenseGetter(null, this.GuiType).LicenseInfo;
                isLicensed = licenseInfo?.CustomerApiEnabled ?? false;
            }
            catch(Exception e) {
                Log.Write(e);
            }

            if (before != isLicensed) {
                Log.Write($"Licensed Advanced Features Enabled changed to {isLicensed}");
                if (isLicensed) {
                    this.mAndonLightMonitor?.Clear(Condition.Unlicensed, true);
                } else {
                    this.mAndonLightMonitor?.Set(Condition.Unlicensed, true);
                }
            } else {
                Log.Write("License refreshed");
            }

            this.AdvancedFeaturesEnabled = isLicensed;
            if (this.DeviceParameters != null) {
                this.DeviceParameters.AdvancedFeaturesLicenseEnabled = isLicensed;
            }
        }

#region LocalDbRetrieval
        /// <summary>
        /// The device is looked up by serial number, and its inventory location becomes both
        /// CurrentLocation and DeviceLocation. A new EventInfo is created with that location and
        /// its admin ancestor id, replacing any previous one along with its session data.
        /// </summary>
        private void LoadCurrentLocationInfo() {
            using (var connection = DalFactory.GetDbConnection(this.DbConnectionString)) {
                connection.Open();
                var devDb = new DeviceDb(connection);
                var device = devDb.GetById(this.DeviceParameters.SerialNumber);
                this.Device = device;
                this.CurrentLocation = new LocationDb(connection).GetById(device.InventoryLocationId);
                this.DeviceLocation = this.CurrentLocation;
                var parentLocationId = new LocationTreeDb(connection).GetAdminAncestorId(device.InventoryLocationId);
                this.EventInfo = new EventLogInfo { DeviceLocationId = DeviceLocation.Id, DeviceParentLocationId = parentLocationId };
            }
        }

        /// <summary>
        /// A null argument resets the current location to the device's own location. The comparison
        /// uses Id, so passing a different object with the same Id changes nothing and publishes
        /// nothing. For example, with DeviceLocation 5 and CurrentLocation 12, calling this with no
        /// argument sets location 5 and publishes the update.
        /// </summary>
        public void UpdateCurrentLocation(WcfLocation location = null) {
            var currentLocation = location ?? this.DeviceLocation;
            if (currentLocation.Id != this.CurrentLocation.Id) {
                this.CurrentLocation = location ?? this.DeviceLocation;
                this.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Publish(this.mCurrentLocation);
            }
        }
#endregion LocalDbRetrieval
    }
}
