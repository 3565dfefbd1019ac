/*
 * Locker state manager built on a five-state machine guarded by one lock. A login moves Idle to
 * LoggingIn, and a successful login moves on to LoggedIn. A failed login, an RFID logout event or
 * a logout command returns it to Idle. A shutdown requested while the locker is not Idle is
 * remembered and carried out at the next Idle request. Once ShuttingDown is reached, every further
 * state request is ignored. Door status from the hardware layer is fed to the auto-logout monitor
 * after a successful initialization.
 */
using System;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    public class LockerStateManager : AbstractDeviceStateManager
    {
        /// <summary>
        /// Both notifications are raised because LogOutMessage is derived from this value; it is
        /// set from the login result and cleared when the session completes.
        /// </summary>
        public override bool SupportsLogout
        {
            get => mSupportsLogout;
            protected set
            {
                if (mSupportsLogout != value)
                {
                    mSupportsLogout = value;
                    OnPropertyChanged(nameof(SupportsLogout));
                    OnPropertyChanged(nameof(LogOutMessage));
                }
            }
        }
        /// <summary>
        /// The user is told to click when a logout command is allowed, and otherwise to close the
        /// door.
        /// </summary>
        public override string LogOutMessage { get
        {
            if(SupportsLogout) return GUIStrings.LogoutClick;
            else return GUIStrings.LogoutCloseDoor;
        } }
        bool mSupportsLogout = false;
        public override string CurrentStatus => "to do: fill out locker hardware status for log overflow printing";
        protected override SoundFiles DeviceOpenNagSound => SoundFiles.DoorOpenTooLong; 
        /// <summary>
        /// Assigned only inside StateChangeRequest while holding mStateLock; each assignment is
        /// logged.
        /// </summary>
        private LockerStates CurrentState
        {
            get => mCurrentState;
            set
            {
                Log.Write($"Current State changed from {mCurrentState} to {value}");
                mCurrentState = value;
            }
        }
        readonly object mStateLock = new object();
        /// <summary>
        /// From Initializing, only a request for Idle is accepted; a request for ShuttingDown made
        /// earlier is deferred until then.
        /// </summary>
        LockerStates mCurrentState = LockerStates.Initializing;

        enum LockerStates
        {
            Initializing,
            Idle,
            LoggingIn,
            LoggedIn,   
            ShuttingDown
        }

        public LockerStateManager(IMediator mediator, WcfDeviceParameters deviceParameters) : base(mediator,deviceParameters)
        {
            // The door monitor is only given its hardware layer later, in
            // OnInitHardwareResultSpecific.
            HardwareMonitorSmall = new DoorStateMonitor(mMediator);
            // Subscribed with a strong reference and removed in DeviceSpecificDispose; this event
            // ends the current session.
            mMediator.EventManager.GetEvent<Events.RfidHardwareReadyForLogout>().Subscribe(OnRfidScanComplete, true);
        }
        protected override void DeviceSpecificDispose()
        {
            mMediator.EventManager.GetEvent<Events.RfidHardwareReadyForLogout>().Unsubscribe(OnRfidScanComplete);
            // The door status handler is removed only when a door status interface exists,
            // matching the condition under which it was added.
            if (((LockerHardware)HardwareInterface).HardwareLayer.DoorStatusInterface != null)
            {
                ((LockerHardware) HardwareInterface).HardwareLayer.DoorStatusInterface.DoorStatusUpdated -=
                    mAutoLogoutMonitor.DoorStatusUpdatedEvent;
            }
        }

        /// <summary>
        /// Set at most once, when shutdown arrives while the state is not Idle; the next Idle
        /// request then becomes ShuttingDown.
        /// </summary>
        bool mShutdownRequested = false;
        bool mImmediateLogoutForShutdown = false;
        protected override void DeviceSpecificShutdown(bool immediateLogout)
        {
            // Stored before the state request because StateChangeRequest reads it to decide
            // whether to log the user out.
            mImmediateLogoutForShutdown = immediateLogout;
            StateChangeRequest(LockerStates.ShuttingDown);
        }

        private void CompleteShutdown(bool successfulShutdown)
        {
            Log.Write("Ready for shutdown");
            // Without a hardware interface the callback is reported as failed and cleared, so it
            // runs at most once.
            if (HardwareInterface != null)
            {   
                HardwareInterface.Shutdown(mRemovePowerAtShutdown, OnHardwareInterfaceShutdownResult);
            }
            else
            {
                Log.Write(Log.Type.Warning, "No hardware interface available to shutdown, returning");
                mShutdownCallback?.Invoke(false);
                mShutdownCallback = null;
            }
        }
        private void OnHardwareInterfaceShutdownResult(Hardware.Commands.CommandResults result)
        {
            // Only CommandResults.Success counts as a successful shutdown; the callback is cleared
            // so a repeated result cannot invoke it again.
            mShutdownCallback?.Invoke(result == Hardware.Commands.CommandResults.Success);
            mShutdownCallback = null;
        }

        protected override void OnInitHardwareResultSpecific(ConditionInfo result)
        {
            // Idle is requested whatever the result, so a deferred shutdown still completes and
            // logins are accepted even after a failed initialization.
            StateChangeRequest(LockerStates.Idle);
            if (result.Condition == ConditionCodes.Success)
            {
                ((DoorStateMonitor) HardwareMonitorSmall).HardwareLayerInitialized(((LockerHardware)HardwareInterface).HardwareLayer);

                // Door events are routed to the auto-logout monitor only when the hardware layer
                // has a door status interface.
                if (((LockerHardware) HardwareInterface).HardwareLayer.DoorStatusInterface != null)
                {
                    ((LockerHardware) HardwareInterface).HardwareLayer.DoorStatusInterface.DoorStatusUpdated +=
                    mAutoLogoutMonitor.DoorStatusUpdatedEvent;
                }
 
            }
        }

        /// <summary>
        /// Returns true only for an accepted transition to LoggingIn, LoggedIn or Idle. A
        /// ShuttingDown request always returns false, even when shutdown starts. Example: while
        /// LoggedIn with SupportsLogout and immediate logout, a shutdown sets the flag and calls
        /// LogOutCommandExecute. That call re-enters this method for Idle on the same thread, which
        /// the lock allows, and there it switches to ShuttingDown and calls CompleteShutdown.
        /// CompleteShutdown always runs while the lock is held.
        /// </summary>
        bool StateChangeRequest(LockerStates newState)
        {
            bool stateChangeSucceeded = false;
            lock (mStateLock)
            {
                // ShuttingDown is terminal; no request can leave it.
                if (CurrentState != LockerStates.ShuttingDown)
                {
                    switch (newState)
                    {
                        case LockerStates.LoggingIn:
                            if (CurrentState == LockerStates.Idle)
                            {
                                CurrentState = LockerStates.LoggingIn;
                                stateChangeSucceeded = true;
                            }
                            break;
                        case LockerStates.ShuttingDown:
                            if (CurrentState == LockerStates.Idle)
                            {
                                CurrentState = LockerStates.ShuttingDown;
                                CompleteShutdown(true);
                            }
                            else
                            {
                                // Repeated shutdown requests while waiting are ignored, so the
                                // user is logged out at most once.
                                if (mShutdownRequested == false)
                                {
                                    Log.Write("Shutdown requested, waiting until state returns to idle");
                                    mShutdownRequested = true;
                                    // Without a logout command or an immediate request, shutdown
                                    // waits for the session to end through the RFID event.
                                    if (SupportsLogout && mImmediateLogoutForShutdown)
                                    {
                                        Log.Write("Logging out current user to allow shutdown");
                                        LogOutCommandExecute();
                                    }
                                }
                            }
                            break;
                        case LockerStates.LoggedIn:
                            if (CurrentState == LockerStates.LoggingIn)
                            {
                                CurrentState = LockerStates.LoggedIn;
                                stateChangeSucceeded = true;
                            }
                            break;
                        // Idle is accepted from any state other than ShuttingDown, which lets a
                        // failed login or a finished session reset the machine.
                        case LockerStates.Idle:
                            if (mShutdownRequested)
                            {
                                CurrentState = LockerStates.ShuttingDown;
                                CompleteShutdown(true);
                            }
                            else
                            {
                                CurrentState = LockerStates.Idle;
                                stateChangeSucceeded = true;
                            }
                            break;
                    }
                }
                else
                {
                    Log.Write($"Requested state change to {newState} ignored because current state is shutting down");
                }
            }
            return stateChangeSucceeded;

        }

        #region LogIn
        protected override void OnLogInRequested(WcfEmployee pendingEmployee)
        {
            // A login proceeds only when the state moves from Idle to LoggingIn; requests arriving
            // in any other state are dropped.
            if (pendingEmployee != null)
            {
                bool stateChangeSucceeded = StateChangeRequest(LockerStates.LoggingIn);
                if (stateChangeSucceeded)
                {
                    // A new login state manager is created for each accepted login and reports
                    // back through OnLogInCompleted.
                    LogInStateManager lsm = new LogInStateManager(mMediator, HardwareInterface);
                    lsm.StartLogIn(pendingEmployee, OnLogInCompleted);
                }
            }
            else
            {
                Log.Write(Common.Log.Type.Error, "Pending employee login request is null.");
            }
        }
        void OnLogInCompleted(LogInCompleteData logInData)
        {
            // Every result except Success returns the locker to Idle, including result codes with
            // no sound case below.
            bool resetToIdleState = true;
            switch (logInData.Result)
            {
                case ConditionCodes.Success:
                    resetToIdleState = false;
                    // Logout by command is allowed only when the login bypassed the hardware.
                    SupportsLogout = logInData.HardwareBypassed;
                    StartLockerSession(logInData);
                    break;
                
                case ConditionCodes.DeviceDoesNotHavePermission:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NotAtThisTool, null));
                    break;
                case ConditionCodes.ConditionWithCustomDescription:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InventoryConditionBad, null));
                    break;
                case ConditionCodes.InvalidPermissions:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied, null));
                    break;
                case ConditionCodes.EmployeeCheckedOutTool:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDeniedToolsOut, null));
                    break;
                case ConditionCodes.EmployeeCheckedInTool:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.CheckToolsOut, null));
                    break;
            }
            if (resetToIdleState)
            {
                StateChangeRequest(LockerStates.Idle);
            }

        }
        /// <summary>
        /// Ends the session whatever SupportsLogout is, unlike the logout command.
        /// </summary>
        private void OnRfidScanComplete(object ignore)
        {
            CompleteLockerSession();
        }

        private void StartLockerSession(LogInCompleteData logInData)
        {
            // LoggedIn is accepted only from LoggingIn, so failing here throws instead of starting
            // a session in the wrong state.
            if (StateChangeRequest(LockerStates.LoggedIn))
            {
                StartSession(logInData);
            }
            else
            {
                throw new Exception("unexpected failure, StartSession() statechangerequest failed");
            }
        }
        #endregion

        #region LogOut
        
        protected override void LogOutCommandExecute()
        {
            // Ignored when logout is not supported; the session then ends through the RFID event.
            if (SupportsLogout)
            {
                CompleteLockerSession();
            }
        }
        /// <summary>
        /// Logout is disabled first, then the session is saved and the employee reset, and last
        /// Idle is requested, which may carry out a deferred shutdown.
        /// </summary>
        private void CompleteLockerSession()
        {
            SupportsLogout = false;
            CompleteSession(DateTime.UtcNow);
            StateChangeRequest(LockerStates.Idle);
        }

        #endregion
        
        
    }
}
