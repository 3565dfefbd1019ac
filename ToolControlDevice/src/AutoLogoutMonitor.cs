/*
 * Runs a single countdown that raises a timeout event when a logged-in user leaves the device idle
 * or leaves a drawer or door open too long. All state is static, including the timer, the flags
 * and the lock, so every instance and the static Reset act on the same countdown. Employee-change
 * and operating-mode events from the event manager, plus the public drawer and door callbacks,
 * update the flags and then restart the countdown through Reset, which picks the drawer-open or
 * the inactivity interval. When the timer fires, OnTimerElapsed raises
 * DrawerOrDoorOpenTimeoutEvent or InactivityTimeoutEvent, chosen by the last reported drawer or
 * door state.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Timers;

using ToolControlGUI;
using ToolControlGUI.Employees;
using static ToolControlDevice.Events;

using ToolControlSystem;
using ToolControlSystem.Wcf;

using Common;

using ToolControlHardware;

using ToolControlDevice.Hardware.DrawerState;
using Timer = System.Timers.Timer;
using ToolControlDevice.Hardware.DoorStatus;

namespace ToolControlDevice
{
    public class AutoLogoutMonitor
    {
        #region DataMembers
        /// <summary>
        /// Static lock shared by the instance handlers, the static Reset and the timer callback. A
        /// C# lock is reentrant, so Reset and Stop can take it again while a handler already holds
        /// it.
        /// </summary>
        private static object mLockObject = new object();

        private static IDeviceInfo mInfo = null;
        private static Timer mTimer = null;
        private static bool mIsDrawerOrDoorOpen = false;
        private static bool mIsIgnoreMode = false;
        private static bool mIsLoggedOut = false;

        public delegate void SimpleDelegate();
        public event SimpleDelegate InactivityTimeoutEvent;
        public event SimpleDelegate DrawerOrDoorOpenTimeoutEvent;
        public static event SimpleDelegate TimeoutConditionClearedEvent;
        #endregion

        #region Constructors

        public AutoLogoutMonitor(IDeviceInfo info)
        {
            mInfo = info;
            // Starts in the logged-out state, so Reset does nothing until a non-locked employee is
            // reported.
            mIsLoggedOut = true;

            // Only Reset starts the timer; until then it keeps the Interval and Enabled values of
            // a new Timer.
            mTimer = new Timer();
            mTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);

            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent);
            mInfo.EventManager.GetEvent<ToolControlGUI.CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdatedEvent);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);
            mInfo.EventManager.GetEvent<ToolControlGUI.CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdatedEvent);

            if (mTimer != null)
            {
                mTimer.Stop();

                mTimer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
                mTimer.Dispose();
                mTimer = null;
            }
        }
        #endregion

        #region EventHandlers

        private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            lock (mLockObject)
            {
                switch (newMode)
                {
                    case DeviceOperatingModes.Normal:
                        mIsIgnoreMode = false;
                        Reset();
                        break;

                    case DeviceOperatingModes.Audit:
                    case DeviceOperatingModes.DrawerTraining:
                    case DeviceOperatingModes.Diagnostics:
                        mIsIgnoreMode = true;
                        Stop();
                        break;

                    default:
                        // Any mode other than the four listed throws out of the event handler.
                        throw new NotImplementedException();
                }
            }
        }

        private void OnCurrentEmployeeUpdatedEvent(WcfEmployee employee)
        {
            lock (mLockObject)
            {
                // The locked placeholder employee marks that nobody is logged in. Any other
                // employee counts as a login and starts the countdown.
                if (employee.Id == EmployeeDefaults.EmployeeLocked.Id)
                {
                    mIsLoggedOut = true;
                    Stop();
                }
                else
                {
                    mIsLoggedOut = false;
                    Reset();
                }
            }
        }

        public void DrawerStateChanged(DrawerStateChangeData drawerStateChangeData)
        {
            lock (mLockObject)
            {
                mIsDrawerOrDoorOpen = drawerStateChangeData.IsOpen;
                // Any drawer change, opening or closing, restarts the countdown and switches
                // between the drawer-open and inactivity intervals.
                Reset();
            }
        }

        public void DoorStatusUpdatedEvent(DoorStatusData newStatus)
        {
            lock (mLockObject)
            {
                mIsDrawerOrDoorOpen = !newStatus.IsClosed;
                Reset();
            }
        }

        /// <summary>
        /// Public and static, so other code can restart the countdown on user activity. It does
        /// nothing once Dispose has cleared the timer.
        /// </summary>
        public static void Reset()
        {
            if (mTimer != null)
            {
                lock (mLockObject)
                {
                    // Stopping first means each call starts a fresh full interval rather than
                    // extending the running one.
                    Stop();

                    if (mIsLoggedOut || mIsIgnoreMode)
                    {
                        return;
                    }

                    // Example: an InactivityTimeoutSeconds of 120 gives 120000 ms. A result of 0
                    // leaves the timer stopped, so no timeout fires; that happens with no info, a
                    // Dispenser GUI or a missing config value.
                    int timeoutIntervalMs = GetIntervalInSeconds() * 1000;
                    if (timeoutIntervalMs != 0)
                    {
                        Log.Write(string.Format("Starting timer for {0} milliseconds", timeoutIntervalMs));

                        mTimer.Interval = timeoutIntervalMs;
                        mTimer.Start();
                    }
                }
            }
        }

        private static int GetIntervalInSeconds()
        {
            if (mInfo == null ||
                mInfo.GuiType == GuiTypes.Dispenser)
            {
                return 0;
            }

            if (mIsDrawerOrDoorOpen)
            {
                return mInfo?.DeviceConfig?.DrawerOpenTimeoutSeconds ?? 0;
            }
            else
            {
                return mInfo?.DeviceConfig?.InactivityTimeoutSeconds ?? 0;
            }
        }

        private static void Stop()
        {
            lock (mLockObject)
            {
                // TimeoutConditionClearedEvent is raised only when the timer was already stopped;
                // stopping a running timer just logs and returns.
                if (mTimer.Enabled)
                {
                    Log.Write("Stopping timer");
                    mTimer.Stop();
                    return;
                }

                TimeoutConditionClearedEvent?.Invoke();
            }
        }

        private void OnTimerElapsed(object sender, EventArgs e)
        {
            lock (mLockObject)
            {
                // System.Timers.Timer repeats by default, so it is stopped here, making each Reset
                // produce at most one timeout event. The callback runs on a thread-pool thread,
                // hence the lock.
                mTimer.Stop();

                // Guards against an elapse that was already queued before a logout or mode change
                // stopped the timer.
                if (mIsLoggedOut || mIsIgnoreMode)
                {
                    Log.Write("Timer elapsed: Ignore Mode");
                    return;
                }

                if (mIsDrawerOrDoorOpen)
                {
                    Log.Write("Timer elapsed: Drawer or Door Open Timeout");
                    DrawerOrDoorOpenTimeoutEvent?.Invoke();
                }
                else
                {
                    Log.Write("Timer elapsed: Inactivity Timeout");
                    InactivityTimeoutEvent?.Invoke();
                }
            }
        }

        #endregion EventHandlers
    }
}
