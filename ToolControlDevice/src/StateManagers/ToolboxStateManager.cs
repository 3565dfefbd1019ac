/*
 * Runs a lock-guarded state machine for a toolbox device, covering start-up, login, logout, the
 * unsecured state, audits and shutdown. Hardware and UI callbacks feed StateChangeRequest, and it
 * decides from CurrentState whether a requested transition happens and which hardware or login
 * call starts next. A login goes through LogInStateManager to OnLogInCompleted and then to
 * LoggedIn. A logout goes through the hardware to OnLogOutCompleted and then back to Idle or
 * LoggedIn. Work held in the pending-employee, audit-data and shutdown fields is picked up the
 * next time Idle is requested, so a login or shutdown requested mid-session runs after the logout.
 */
using System;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Presentation.Events;
using Common;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Login;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlSystem.Enums;

namespace ToolControlDevice.StateManagers
{
    /// <summary>
    /// Device state manager for a toolbox: it tracks session state in ToolboxStates and creates a
    /// DrawerStateMonitor to handle drawer changes made outside a session.
    /// </summary>
    public class ToolboxStateManager : AbstractDeviceStateManager
    {
        //used for logging out from audit -------------------------------------------------------
        private LogInCompleteData mLastLoginData; //recorded at login complete
        /// <summary>
        /// When not null, the next Idle request logs back in with this data instead of going idle;
        /// every login completion clears it.
        /// </summary>
        private LogInCompleteData mAuditLoginData = null; //set to a copy of mLastLoginData to start audit

        /// <summary>
        /// Reports false while no hardware interface exists; the setter discards any value.
        /// </summary>
        public override bool SupportsLogout { get { return HardwareInterface?.SupportsLogout ?? false; } protected set { } }
        public override string LogOutMessage { get { return ToolControlSystem.LocalizedText.GUIStrings.LogoutClick; } }
        public override string CurrentStatus { get { return "to do: fill out toolbox hardware status for log overflow printing"; } }
        protected override SoundFiles DeviceOpenNagSound => SoundFiles.DrawerOpenTooLong;

        //state management
        private enum ToolboxStates
        {
            Initializing,
            Idle,
            LoggingIn,
            LoggedIn,
            LoggingOut,
            ShuttingDown,
            Unsecured,
        }

        /// <summary>
        /// Every change is logged; the setter is only called inside StateChangeRequest while
        /// mStateLock is held.
        /// </summary>
        private ToolboxStates CurrentState
        {
            get
            {
                return mCurrentState;
            }

            set
            {
                Log.Write($"Current State changed from {mCurrentState} to {value}");
                mCurrentState = value;
            }
        }

        //manual login by swipe at hardware requires storing of data between states
        private WcfEmployee mPendingEmployeeLogIn = null;
        /// <summary>
        /// Set when login returned OperationSucceededWithErrors; passed to the hardware logout, and
        /// it lets a failed logout still end the session once.
        /// </summary>
        private bool mLoggedInWithHardwareError = false;

        //state management - shutdown after log out
        private bool mShutdownRequested = false;
        /// <summary>
        /// Read when a shutdown request arrives while LoggedIn: if true, the user is logged out at
        /// once instead of waiting for a normal logout.
        /// </summary>
        private bool mImmediateLogoutForShutdown = false;

        //atomic state machine functions
        private object mStateLock = new object();
        /// <summary>
        /// Leaves Initializing only through OnInitHardwareResultSpecific, which requests Idle or
        /// Unsecured.
        /// </summary>
        private ToolboxStates mCurrentState = ToolboxStates.Initializing;

        public ToolboxStateManager(IMediator mediator, WcfDeviceParameters deviceParameters) : base(mediator, deviceParameters)
        {
            HardwareMonitor = new DrawerStateMonitor(mMediator);
        }

        #region Dispose and Shutdown
        protected override void DeviceSpecificDispose()
        {
            // Removes the auto-logout handler that OnInitHardwareResultSpecific attached to the
            // same provider.
            if (((ToolboxHardware)HardwareInterface).HardwareLayer.DrawerStateChangeProvider != null)
            {
                ((ToolboxHardware)HardwareInterface).HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= mAutoLogoutMonitor.DrawerStateChanged;
            }
        }

        protected override void DeviceSpecificShutdown(bool immediateLogout)
        {
            // Must be stored before the request, because the ShuttingDown branch reads it to
            // decide whether to force a logout.
            mImmediateLogoutForShutdown = immediateLogout;
            StateChangeRequest(ToolboxStates.ShuttingDown);
        }

        /// <summary>
        /// Runs inside StateChangeRequest after CurrentState is set to ShuttingDown, so every later
        /// state request is ignored.
        /// </summary>
        private void CompleteShutdown(bool successfulShutdown) // toolbox device value is ignored
        {
            Log.Write("Ready for shutdown");

            if (HardwareInterface != null)
                HardwareInterface.Shutdown(mRemovePowerAtShutdown, OnDeviceSpecificShutdownResult);
            else
            {
                Log.Write(Log.Type.Warning, "No hardware interface available to shutdown, returning");
                // Cleared after use so this path reports the failed shutdown only once.
                mShutdownCallback?.Invoke(false);
                mShutdownCallback = null;
            }
        }

        private void OnDeviceSpecificShutdownResult(CommandResults result)
        {
            // Converts the hardware command result to the bool the shutdown callback expects.
            mShutdownCallback?.Invoke(result == CommandResults.Success);
        }
        #endregion Dispose and Shutdown

        #region Hardware Events
        protected override void OnInitHardwareResultSpecific(ConditionInfo result)
        {
            bool wasUnlocked = false;

            // If init failed, wasUnlocked stays false and the device still moves to Idle, without
            // the monitor or event subscriptions.
            if (result.Condition == ConditionCodes.Success)
            {
                var toolboxHardware = (ToolboxHardware)HardwareInterface;
                // Sticky flag: true if the lock was found unlocked at startup, which sends the
                // device to Unsecured instead of Idle.
                wasUnlocked = toolboxHardware.HardwareLayer.LockStatusInterface.WasUnlockedAtStartupSticky;

                //hardware monitor is for handling external changes
                var hardwareMonitor = (DrawerStateMonitor)HardwareMonitor;
                hardwareMonitor.HardwareLayerInitialized(toolboxHardware.HardwareLayer);

                // Tells the monitor the toolbox starts secured; the unlocked case is reported
                // inside the Unsecured transition.
                if (!wasUnlocked)
                    hardwareMonitor.ToolboxUnsecuredStateUpdated(false);

                //auto logout
                if (toolboxHardware.HardwareLayer.DrawerStateChangeProvider != null)
                {
                    toolboxHardware.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += mAutoLogoutMonitor.DrawerStateChanged;
                }

                // Handled on a background thread with a kept-alive subscription; the handler only
                // requests Unsecured.
                mMediator.EventManager.GetEvent<Events.SpontaneousUnlockedEvent>().Subscribe(OnSpontaneousUnlockedEvent, ThreadOption.BackgroundThread, true);
            }

            // Unsecured is only accepted from Initializing or Idle, so the device holds in
            // Unsecured until SecureHardware succeeds.
            if (wasUnlocked)
                StateChangeRequest(ToolboxStates.Unsecured);
            else
                StateChangeRequest(ToolboxStates.Idle);
        }

        private void OnSpontaneousUnlockedEvent(object obj)
        {
            // Ignored unless the current state is Idle or Initializing, so an unlock during a
            // session does not interrupt it.
            StateChangeRequest(ToolboxStates.Unsecured);
        }

        protected override void OnLogInRequested(WcfEmployee pendingEmployee)
        {
            // While a login is pending, any further request is dropped and the first employee is
            // kept.
            if (mPendingEmployeeLogIn == null)
            {
                mPendingEmployeeLogIn = pendingEmployee;
                StateChangeRequest(ToolboxStates.LoggingIn);
            }
        }

        private void OnLogInCompleted(LogInCompleteData logInData)
        {
            // OperationSucceededWithErrors counts as a login, but it is remembered so logout can
            // be forced later.
            if (logInData.Result == ConditionCodes.Success || logInData.Result == ConditionCodes.OperationSucceededWithErrors)
            {
                mLoggedInWithHardwareError = logInData.Result == ConditionCodes.OperationSucceededWithErrors;
                mLastLoginData = logInData;
                mPendingEmployeeLogIn = null; //no longer needed
                // Clears audit data so a later Idle does not log the audit user in again.
                mAuditLoginData = null;

                // Throws if LoggedIn cannot be entered, for example after shutdown has started.
                StartToolboxSession(logInData);

                if (logInData.AuditMode) //if audit logging in, begin the audit process after anything else happens
                {
                    // Audit steps run only after the session has started, so the overlay opens on
                    // a logged-in session showing all users' tools.
                    ToolListManager.ToggleCurrentUserAllUsersCommand.Execute(null); //switch tool list to @all users
                    ((IDeviceInfo)mMediator).SaveEventLogToDatabase(AuditLogBuilder.Started(mMediator.EventInfo));
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.StartingAuditMode));
                    mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new ToolboxAuditManager(mMediator, OnAuditCompleted));
                }
            }
            else
            {
                // On failure both queued logins are dropped, so the Idle request below really goes
                // idle unless shutdown is pending.
                mPendingEmployeeLogIn = null;
                mAuditLoginData = null;
                StateChangeRequest(ToolboxStates.Idle);
            }
        }

        private void StartToolboxSession(LogInCompleteData logInData)
        {
            if (StateChangeRequest(ToolboxStates.LoggedIn))
            {
                StartSession(logInData);
            }
            else
            {
                // LoggedIn is only reachable from LoggingIn or LoggingOut; anything else means the
                // login callback arrived out of order.
                throw new Exception("unexpected failure, StartSession() statechangerequest failed");
            }
        }

        /// <summary>
        /// Called by the hardware LogOut started in the LoggingOut transition; the photo save runs
        /// whether or not the logout succeeded.
        /// </summary>
        private void OnLogOutCompleted(CommandResults result, object logOutData)
        {
            //used to save photo data at the right time
            System.DateTime startTime = System.DateTime.UtcNow;

            //save camera photos after successful log out
            if (logOutData is ToolboxLogoutData)
            {
                var toolboxLogoutData = logOutData as ToolboxLogoutData;

                if(toolboxLogoutData.ImageSet != null)
                {
                    // Only the first camera's calibration data is used for saving; with no cameras
                    // it is null.
                    var cameras = ((ToolboxHardware)HardwareInterface).HardwareLayer.CameraCalibrationDataSet;
                    Hardware.CameraBoard.CameraCalibrationData cameraCalibrationData;
                    if (cameras != null && cameras.Count > 0)
                        cameraCalibrationData = cameras[0];
                    else
                        cameraCalibrationData = null;

                    int imageCount = Hardware.CameraBoard.ArchiveImageSaver.SaveImageSet(toolboxLogoutData.ImageSet, mMediator, startTime, cameraCalibrationData);
                    Log.Write($"Saved {imageCount} archive images");
                }
                else
                {
                    Log.Write(Log.Type.Warning, "No image set to save");
                }
            }

            // A successful logout closes the session and requests Idle, which may then run a
            // pending shutdown, audit login or employee login.
            if (result == CommandResults.Success)
            {
                CompleteSession(startTime);
                StateChangeRequest(ToolboxStates.Idle);
            }
            else
            {
                // After a failed logout, a login that was waiting on this logout is dropped.
                mPendingEmployeeLogIn = null;

                // Sessions that began with hardware errors get one failed logout treated as final,
                // and the flag is cleared so this happens only once.
                if (mLoggedInWithHardwareError)
                {
                    //leave-behind logout without retry
                    mLoggedInWithHardwareError = false;
                    CompleteSession(startTime);
                    StateChangeRequest(ToolboxStates.Idle);
                }
                else
                {
                    Log.Write(result);
                    // LoggedIn is accepted from LoggingOut, so the user stays logged in and can
                    // try to log out again.
                    StateChangeRequest(ToolboxStates.LoggedIn);
                }
            }
        }

        protected override void LogOutCommandExecute()
        {
            Log.Write("User input");
            StateChangeRequest(ToolboxStates.LoggingOut);
        }

        #endregion Hardware Events

        /// <summary>
        /// Note: This state machine does not have recovery mechanisms for failures in log in / log out / shutdown
        /// </summary>
        private bool StateChangeRequest(ToolboxStates newState)
        {
            // Stays false when the request only queues or redirects work, for example a logout
            // started for a new login.
            bool gotRequestedState = false;

            lock (mStateLock)
            {
                // ShuttingDown is terminal: once entered, every request is logged and dropped.
                if (CurrentState != ToolboxStates.ShuttingDown)
                {
                    switch (newState)
                    {
                        case ToolboxStates.LoggingIn:
                            // mPendingEmployeeLogIn must already be set by OnLogInRequested or
                            // StartAudit before this request.
                            if (CurrentState == ToolboxStates.Idle)
                            {
                                CurrentState = ToolboxStates.LoggingIn;
                                var stateManager = new LogInStateManager(mMediator, HardwareInterface);
                                stateManager.StartLogIn(mPendingEmployeeLogIn, OnLogInCompleted);
                                gotRequestedState = true;
                            }
                            else if (CurrentState == ToolboxStates.LoggedIn)
                            {
                                Log.Write("Logging out current user to allow new user to log in");
                                // Re-enters StateChangeRequest on the same thread; the lock is
                                // reentrant, so this becomes a LoggingOut transition. The pending
                                // employee is logged in when the logout's Idle request runs.
                                LogOutCommandExecute();
                            }
                            break;
                        case ToolboxStates.ShuttingDown:
                            // Only Idle and Unsecured have no session in progress, so shutdown can
                            // start at once.
                            if (CurrentState == ToolboxStates.Idle || CurrentState == ToolboxStates.Unsecured)
                            {
                                CurrentState = ToolboxStates.ShuttingDown;
                                CompleteShutdown(true);
                            }
                            else
                            {
                                // A repeated request while waiting does nothing more; the flag
                                // makes the next Idle request shut down.
                                if (!mShutdownRequested)
                                {
                                    Log.Write("Shutdown requested, waiting until state returns to idle");
                                    mShutdownRequested = true;

                                    // Without the immediate-logout option, a logged-in user keeps
                                    // the session and shutdown waits for their logout.
                                    if (CurrentState == ToolboxStates.LoggedIn && mImmediateLogoutForShutdown)
                                    {
                                        Log.Write("Logging out current user to allow shutdown");
                                        LogOutCommandExecute();
                                    }
                                }
                            }
                            break;
                        case ToolboxStates.LoggedIn:
                            if (CurrentState == ToolboxStates.LoggingIn || CurrentState == ToolboxStates.LoggingOut )
                            {
                                CurrentState = ToolboxStates.LoggedIn;
                                gotRequestedState = true;
                            }
                            break;
                        case ToolboxStates.LoggingOut:
                            if (CurrentState == ToolboxStates.LoggedIn)
                            {
                                CurrentState = ToolboxStates.LoggingOut;
                                gotRequestedState = true;

                                //if no ac power it is a forced logout
                                bool withAccessFailures = BatteryMonitor?.Status?.AC_Present == false
                                    && mPendingEmployeeLogIn == null; //dc power but no pending employee

                                HardwareInterface.LogOut(withAccessFailures, mLoggedInWithHardwareError, OnLogOutCompleted);
                            }
                            break;
                        case ToolboxStates.Idle:
                            // Priority on reaching Idle: a pending shutdown first, then an audit
                            // re-login, then a queued employee login, and otherwise truly idle. In
                            // the first three cases gotRequestedState stays false.
                            if (mShutdownRequested)
                            {
                                CurrentState = ToolboxStates.ShuttingDown;
                                CompleteShutdown(true);
                            }
                            else if (mAuditLoginData != null)
                            {
                                CurrentState = ToolboxStates.LoggingIn;
                                LogInStateManager stateManager = new LogInStateManager(mMediator, HardwareInterface);
                                stateManager.StartLogIn(mAuditLoginData, OnLogInCompleted);
                            }
                            else if(mPendingEmployeeLogIn != null)
                            {
                                CurrentState = ToolboxStates.LoggingIn;
                                LogInStateManager stateManager = new LogInStateManager(mMediator, HardwareInterface);
                                stateManager.StartLogIn(mPendingEmployeeLogIn, OnLogInCompleted);
                            }
                            else
                            {
                                CurrentState = ToolboxStates.Idle;
                                gotRequestedState = true;
                            }
                            break;
                        case ToolboxStates.Unsecured:
                            if (CurrentState == ToolboxStates.Initializing || CurrentState == ToolboxStates.Idle)
                            {
                                // Publishes the LogInScanRouteRequest with true and the "unsecured
                                // state block" reason; OnUnlockedRecoveryResult publishes the
                                // matching false request.
                                mMediator.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "unsecured state block", nameof(ToolboxStateManager), null));

                                CurrentState = ToolboxStates.Unsecured;
                                gotRequestedState = true;
                                if (HardwareMonitor != null)
                                {
                                    ((DrawerStateMonitor)HardwareMonitor).ToolboxUnsecuredStateUpdated(true);
                                }
                                // Asks the hardware to secure itself; its result arrives in
                                // OnUnlockedRecoveryResult, which alone leaves Unsecured.
                                HardwareInterface.SecureHardware(OnUnlockedRecoveryResult);
                            }
                            break;
                    }
                }
                else
                {
                    Log.Write($"Requested state change to {newState} ignored because current state is shutting down");
                }
            }

            return gotRequestedState;
        }

        private void OnUnlockedRecoveryResult(ConditionCodes result)
        {
            // Only success leaves Unsecured; any other result is logged and the device stays
            // Unsecured.
            if (result == ConditionCodes.Success) 
            {
                mMediator.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "unsecured state block", nameof(ToolboxStateManager), null));

                if (HardwareMonitor != null)
                {
                    ((DrawerStateMonitor)HardwareMonitor).ToolboxUnsecuredStateUpdated(false);
                }

                // Unsecured is not matched by the Idle branch, so this goes through the usual Idle
                // priority checks.
                StateChangeRequest(ToolboxStates.Idle);
            }
            else
            {
                Log.Write(Log.Type.Error, "!!! Not expecting a return besides success here.");
            }
        }

        #region Audit
        /// <summary>
        /// Needs an earlier successful login, because mLastLoginData is copied without a null
        /// check.
        /// </summary>
        public override void StartAudit()
        {
            //retain last login data and get ready to log back in for the audit
            mAuditLoginData = mLastLoginData.Copy();
            mAuditLoginData.AuditMode = true;

            //prepare to log back in by employee barcode
            mPendingEmployeeLogIn = mLastLoginData.Employee;
            // From LoggedIn this starts a logout. When that logout completes, the Idle request
            // finds mAuditLoginData and logs in again in audit mode.
            StateChangeRequest(ToolboxStates.LoggingIn);
        }

        private void OnAuditCompleted(bool success)
        {
            if (success)
            {
                ((IDeviceInfo)mMediator).SaveEventLogToDatabase(AuditLogBuilder.Completed(mMediator.EventInfo));
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AuditComplete));
            }

            // Called on both success and failure, so the audit session always ends with a logout
            // back to Idle.
            LogOutCommandExecute();
        }
        #endregion Audit
    }
}
