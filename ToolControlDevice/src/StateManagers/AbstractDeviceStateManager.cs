/*
 * Base class for device state managers. The constructor builds the login checker, battery monitor,
 * tool list, menu and logout commands and the auto-logout monitor, subscribes to login,
 * software-update and battery events, and finally starts hardware initialization. Derived classes
 * supply the device-specific state machine through the abstract members. When the initialization
 * result arrives, the in-progress flag is cleared and any stored software update is rechecked.
 * StartSession and CompleteSession bracket a user session, and CompleteSession rechecks the
 * pending update once the employee is back to the locked default. Dispose removes the
 * subscriptions before disposing the owned objects and then calls the derived cleanup.
 */
using System;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Login;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    public abstract class AbstractDeviceStateManager : NotifyPropertyChangedBase, IStateManager, System.IDisposable
    {
        protected IMediator mMediator;
        private LoginPermissionChecker mLoginChecker;
        public abstract bool SupportsLogout { get; protected set; }
        protected abstract void LogOutCommandExecute();
        public abstract string CurrentStatus { get; }
        public abstract string LogOutMessage { get; }
        protected abstract SoundFiles DeviceOpenNagSound { get; }
        public IMainHwInterface HardwareInterface { get; protected set; }
        /// <summary>
        /// False whenever no hardware interface has been created yet.
        /// </summary>
        public bool IsSimulator => HardwareInterface?.IsSimulator ?? false;
        public System.IDisposable HardwareMonitor { get; protected set; } = null;
        public System.IDisposable HardwareMonitorSmall { get; protected set; } = null;

        public ICommand MenuCommand { get; }
        private void MenuCommandExecute()
        {
            Log.Write("User input");
            var settingsMenuVm = new MainMenuVM(mMediator, HardwareInterface.SystemChangesMenuProvider, HardwareInterface.TroubleshootingMenuProvider);
        }

        public ICommand LogOutCommand { get; }
        public ToolControlDevice.Hardware.ToolListVM ToolListManager { get; }
        /// <summary>
        /// Always false, so nothing here is ever reported as unsaved.
        /// </summary>
        public bool AreThereUnsavedChanges() => false;

        /// <summary>
        /// The callback and power flag are stored before the derived call because a derived manager
        /// may complete shutdown immediately and read them; for example, a locker that is already
        /// Idle calls the hardware shutdown inside DeviceSpecificShutdown.
        /// </summary>
        public void Shutdown(bool removePower, bool immediateLogout, Action<bool> callback)
        {
            Log.Write($"Shutdown requested, removePower: {removePower} immediateLogout: {immediateLogout}");
            mShutdownCallback = callback;
            mRemovePowerAtShutdown = removePower;
            DeviceSpecificShutdown(immediateLogout);
        }
        //when in the ShuttingDown state, use it to call the callback with success or fail.
        protected bool mHardwareInitializeInProgress = false;
        /// <summary>
        /// Invoked once with the shutdown outcome, then set to null by the derived code.
        /// </summary>
        protected Action<bool> mShutdownCallback = null;
        protected bool mRemovePowerAtShutdown = false;
        protected bool mShutdownPending = false;

        protected AbstractDeviceStateManager(IMediator mediator, WcfDeviceParameters deviceParameters)
        {
            mMediator = mediator;
            mLoginChecker = new LoginPermissionChecker(mMediator, null);
            BatteryMonitor = new BatteryStatusMonitor(mMediator);
            ToolListManager = new Hardware.ToolListVM(mediator);
            
            MenuCommand = new SimpleCommand()
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => MenuCommandExecute()
            };

            LogOutCommand = new SimpleCommand()
            {
                CanExecuteDelegate = x => SupportsLogout,
                ExecuteDelegate = x => LogOutCommandExecute()
            };
            // Raised before the update subscription and InitHardware so an update event that
            // arrives during initialization is deferred rather than acted on.
            mHardwareInitializeInProgress = true;
            mAutoLogoutMonitor = new AutoLogoutMonitor(mMediator);
            mAutoLogoutMonitor.InactivityTimeoutEvent += OnInactivityTimeout;
            mAutoLogoutMonitor.DrawerOrDoorOpenTimeoutEvent += OnDeviceOpenTimeout;
            // This event is reached through the type, not the instance, so Dispose must remove
            // this handler or the static event keeps referencing this manager.
            AutoLogoutMonitor.TimeoutConditionClearedEvent += OnAutoLogoutTimeoutConditionCleared;
            // The second argument asks the event aggregator to hold a strong reference, which is
            // why Dispose unsubscribes explicitly.
            mMediator.EventManager.GetEvent<Events.LogInStartEvent>().Subscribe(OnLogInRequested, true);
            mMediator.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Subscribe(OnSoftwareUpdatePending);
            // Battery updates are delivered on the UI thread and held with a strong reference.
            mMediator.EventManager.GetEvent<Events.BatteryStatusUpdatedEvent>().Subscribe(OnBatteryStatusUpdated, ThreadOption.UIThread, true);
            // Runs last and inside the base constructor, so derived constructor bodies have not
            // run yet when Initialize is called.
            InitHardware(deviceParameters);
        }
        
        /// <summary>
        /// Subscriptions are removed first so no handler fires on an object being torn down; the
        /// derived cleanup runs last, after the auto-logout monitor has been disposed.
        /// </summary>
        public void Dispose()
        {
            mMediator.EventManager.GetEvent<Events.BatteryStatusUpdatedEvent>().Unsubscribe(OnBatteryStatusUpdated);
            mMediator.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Unsubscribe(OnSoftwareUpdatePending);
            mMediator.EventManager.GetEvent<Events.LogInStartEvent>().Unsubscribe(OnLogInRequested);
            ToolListManager?.Dispose();
            BatteryMonitor?.Dispose();
            mLoginChecker?.Dispose();
            if (mAutoLogoutMonitor != null)
            {
                mAutoLogoutMonitor.DrawerOrDoorOpenTimeoutEvent -= OnDeviceOpenTimeout;
                mAutoLogoutMonitor.InactivityTimeoutEvent -= OnInactivityTimeout;
                AutoLogoutMonitor.TimeoutConditionClearedEvent -= OnAutoLogoutTimeoutConditionCleared;
                mAutoLogoutMonitor.Dispose();
            }
            HardwareMonitor?.Dispose();
            HardwareMonitorSmall?.Dispose();
            DeviceSpecificDispose();
        }
        
        
        public BatteryStatusMonitor BatteryMonitor { get; }
        /// <summary>
        /// Forwards each status into the monitor that the hardware interface was attached to in
        /// InitHardware.
        /// </summary>
        private void OnBatteryStatusUpdated(Hardware.BatteryStatus.BatteryControlStatus newStatus)
        {
            BatteryMonitor.BatteryStatusUpdated(newStatus);
        }

        private void InitHardware(WcfDeviceParameters deviceParameters)
        {
            // The factory chooses the concrete hardware from the device parameters; the result is
            // kept for the shutdown, battery and login paths.
            HardwareInterface = DeviceHardwareFactory.GetMainHwInterface(mMediator, deviceParameters);
            HardwareInterface.Initialize(OnInitHardwareResult);
            // The battery monitor is attached after Initialize is started, not after it completes.
            BatteryMonitor.SetHardwareInterface(HardwareInterface);
        }

        /// <summary>
        /// Derived handling runs first (a locker moves to Idle here), then a failure is shown as an
        /// overlay. The device status error flag is set when the condition is not Success and
        /// cleared otherwise. Only after the flag is cleared is the stored update rechecked, so an
        /// update that arrived during initialization is acted on now.
        /// </summary>
        private void OnInitHardwareResult(ConditionInfo result)
        {
            OnInitHardwareResultSpecific(result);
            if(result.Condition != ConditionCodes.Success)
                mMediator.EventManager.GetEvent<ToolControlGUI.OverlayRequestEvent>().Publish(new ToolControlGUI.Shared.MessageOverlayVM(result.DevInfo(), null));
            DeviceStatusHelper.UpdateDeviceStatusState(result.Condition != ConditionCodes.Success, ToolStatuses.DeviceHardwareError, mMediator, mMediator.Device.ToolId.Value, false);
            mHardwareInitializeInProgress = false;
            OnSoftwareUpdatePending(mSoftwareUpdatePending);
        }
        protected abstract void OnInitHardwareResultSpecific(ConditionInfo result);

        /// <summary>
        /// A null or empty version means no update is pending. A non-empty version triggers a
        /// shutdown request only when the session employee is the locked default and hardware
        /// initialization has finished. In every other case the version is only stored, to be
        /// rechecked after initialization and when a session completes.
        /// </summary>
        protected void OnSoftwareUpdatePending(string newSoftwareVersion)
        {
            mSoftwareUpdatePending = newSoftwareVersion;
            if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
            {
                Log.Write($"Software update pending to version {newSoftwareVersion}");
                if ((mMediator.SessionEmployee.Id == EmployeeDefaults.EmployeeLocked.Id) && !mHardwareInitializeInProgress)
                {
                    mMediator.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo("Device software update", mSoftwareUpdatePending, FileTypes.UpdateDevice));
                } 
            }
        }
        /// <summary>
        /// Default behaviour shows a three-second "not supported" overlay; derived classes may
        /// override it.
        /// </summary>
        public virtual void StartAudit()
        {
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new TimedTextOverlayVM(GUIStrings.Audit, GUIStrings.Audit + ": " + GUIStrings.NotSupported, 3000, null));
        }
        protected AutoLogoutMonitor mAutoLogoutMonitor;
        private void OnInactivityTimeout()
        {
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SessionTimeExpired, null));
            // Logout runs only when the command can execute, that is when SupportsLogout is true;
            // otherwise only the sound plays.
            if (LogOutCommand.CanExecute(null)) LogOutCommand.Execute(null);
        }
        private void OnDeviceOpenTimeout()
        {
            // Plays the derived device's own sound with the nag option so it repeats until
            // stopped.
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(DeviceOpenNagSound, null, SoundInfo.PlayOptions.Nag));

        }
        private void OnAutoLogoutTimeoutConditionCleared()
        {
            // Stops the same sound that OnDeviceOpenTimeout started, as chosen by
            // DeviceOpenNagSound.
            mMediator.EventManager.GetEvent<SoundStopNagRequestEvent>().Publish(DeviceOpenNagSound);
        }
        protected abstract void DeviceSpecificShutdown(bool immediateLogout);
        protected abstract void DeviceSpecificDispose();
        protected abstract void OnLogInRequested(WcfEmployee pendingEmployee);

        ////////////////////////////////////////////////////////////
        #region shared with derived classes
        protected void StartSession(LogInCompleteData logInData)
        {
            // The employee is set before the mediator session starts so the session is opened for
            // that employee.
            mMediator.SetCurrentEmployee(logInData.Employee);
            mMediator.StartSession(logInData);
        }
        protected void CompleteSession(DateTime timeStamp)
        {
            // The connection is disposed by the using block even if the parameter update throws.
            using (var conn = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                conn.Open();
                // Must run before the employee is reset to the locked default, because it reads
                // the current employee's display name.
                new DeviceParametersDb(conn).UpdateSingleParameter(ParameterNamesDevice.LastEmployeeAccessName, mMediator.CurrentEmployee.DisplayName);
            }
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Welcome, null));
            
            //store to db
            mMediator.EndSession(timeStamp);
            mMediator.SetCurrentEmployee(EmployeeDefaults.EmployeeLocked);
            // Now that the employee is the locked default, a stored update can turn into a
            // shutdown request.
            OnSoftwareUpdatePending(mSoftwareUpdatePending);

        }
        /// <summary>
        /// Last announced update version; null or empty means none.
        /// </summary>
        protected string mSoftwareUpdatePending;
        #endregion
    }
}
