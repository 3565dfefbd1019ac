/*
 * Base for an inactivity timer that raises InactivityTimeoutEvent when a logged-in user has been
 * idle for an interval a subclass supplies. Only one monitor is current at a time: building a new
 * one disposes the previous one, and the static Reset lets any caller restart the current
 * monitor's countdown after user activity. Login state comes from the current-employee event,
 * where the locked employee means logged out; logging out stops the timer and logging in starts
 * it. Timer callbacks, resets and stops each take the instance lock.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Common;
using Common.Timers;
using ToolControlGUI.Employees;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared
{
    public abstract class AbstractLogoutMonitor
    {
        public delegate void SimpleDelegate();

        /// <summary>
        /// The single live monitor that the static Reset targets; Dispose clears it.
        /// </summary>
        protected static AbstractLogoutMonitor mCurrentLogoutMonitor = null;
        protected readonly Object mLockObject = new Object();

        protected IDisplayManagerInfo mInfo;
        private OneShotTimer mTimer;
        /// <summary>
        /// While this is set, Reset_NonStatic starts no countdown and an elapsed timer raises
        /// nothing.
        /// </summary>
        protected bool mIsIgnoreMode;
        protected bool mIsLoggedOut;
        /// <summary>
        /// Zero turns the override off; a positive value caps or supplies the timeout, as worked
        /// through in Reset_NonStatic.
        /// </summary>
        private int mEnforcedMinimumTimeoutSeconds = 0;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public AbstractLogoutMonitor(IDisplayManagerInfo info)
        {
            // The previous monitor is disposed before this one takes its place, which also drops
            // that monitor's employee subscription and timer.
            lock (mLockObject)
            {
                mCurrentLogoutMonitor?.Dispose();
                mCurrentLogoutMonitor = this;
            }
            mInfo = info;
            // Starts logged out, so no countdown runs until an employee update reports a real
            // login.
            mIsLoggedOut = true;
            mTimer = new OneShotTimer(OnTimerElapsed, 1000);

            // Strong background-thread subscription; Dispose unsubscribes it.
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdatedEvent, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }

        public event SimpleDelegate InactivityTimeoutEvent;
        public event SimpleDelegate TimeoutConditionClearedEvent;

        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdatedEvent);

            lock (mLockObject)
            {
                if (mTimer != null)
                {
                    mTimer.Dispose();
                    mTimer = null;
                }
                mCurrentLogoutMonitor = null;
            }
        }

        protected virtual void OnCurrentEmployeeUpdatedEvent(WcfEmployee employee)
        {
            // Logged out exactly when the employee is the default locked employee.
            LoginUpdated(employee.Id == EmployeeDefaults.EmployeeLocked.Id);
        }

        protected void LoginUpdated(bool isLoggedOut)
        {
            lock (mLockObject)
            {
                mIsLoggedOut = isLoggedOut;
                if (isLoggedOut)
                {
                    Stop(writeLog: true);
                }
                else
                {
                    Reset_NonStatic(writeLog: true);
                }
            }
        }

        public static void Reset(bool writeLog = false)
        {
            // Does nothing when no monitor is current.
            mCurrentLogoutMonitor?.Reset_NonStatic(writeLog);
        }

        protected void Reset_NonStatic(bool writeLog = false)
        {
            // After Dispose, mTimer is null, so late resets return here.
            if (mTimer == null)
            {
                // object already closed.
                return;
            }

            lock (mLockObject)
            {
                // Stopping first means each reset starts a full new period instead of running
                // alongside an old one. When no timer was running, Stop also raises
                // TimeoutConditionClearedEvent.
                Stop();
                if (mIsLoggedOut || mIsIgnoreMode)
                {
                    // if not logged in or ignore mode is enabled, don't start a timer.
                    return;
                }

                // Worked cases: a subclass interval of 300 with an enforced 60 gives 60; an
                // interval of 0 with an enforced 60 gives 60; an enforced 0 leaves the interval as
                // it is, and an interval of 0 then starts no timer.
                int interval = GetIntervalInSeconds();
                if (EnforcedMinimumTimeoutSeconds > 0)
                {
                    // enforce a minimum timeout on certain screens., 
                    if (interval > 0)
                    {
                        // already have an upper time limit, so take the minimum.
                        interval = Math.Min(interval, EnforcedMinimumTimeoutSeconds);
                    }
                    else
                    {
                        // this screen type is normally timeout ignored, use the enforced timeout
                        interval = EnforcedMinimumTimeoutSeconds;
                    }
                }

                int timeoutPeriodMs = interval * 1000; // convert to ms

                if (timeoutPeriodMs != 0)
                {
                    // If there is a timeout period, start timer. Otherwise, do nothing.
                    if (writeLog)
                    {
                        Log.Write($@"Starting timer for {timeoutPeriodMs} milliseconds");
                    }
                    mTimer.Start(timeoutPeriodMs);
                }
            }
        }

        protected abstract int GetIntervalInSeconds();

        public int EnforcedMinimumTimeoutSeconds
        {
            get => mEnforcedMinimumTimeoutSeconds;
            set
            {
                // Changing the value restarts the countdown at once with the new limit, without
                // writing the start log.
                Log.Write($@"Changing enforced minimum timeout seconds from {mEnforcedMinimumTimeoutSeconds} to {value}");
                mEnforcedMinimumTimeoutSeconds = value;
                Reset_NonStatic();
            }
        }

        protected void Stop(bool writeLog = false)
        {
            lock (mLockObject)
            {
                // TimeoutConditionClearedEvent fires only when Stop finds the timer idle, for
                // example after it has already elapsed; stopping a running timer raises nothing.
                if (mTimer.Enabled)
                {
                    if (writeLog)
                    {
                        Log.Write(@"Stopping timer");
                    }
                    mTimer.Stop();
                }
                else
                {
                    TimeoutConditionClearedEvent?.Invoke();
                }
            }
        }

        private void OnTimerElapsed()
        {
            lock (mLockObject)
            {
                mTimer.Stop();

                // Login and ignore mode are checked again at firing time, since they can change
                // after the timer starts.
                if (mIsLoggedOut || mIsIgnoreMode)
                {
                    Log.Write($@"Timer elapsed: Ignore Mode");
                }
                else if (!SpecialTimerElapsedHandler())
                {
                    Log.Write($@"Timer elapsed: Inactivity Timeout");
                    InactivityTimeoutEvent?.Invoke();
                }
            }
        }

        /// <summary>
        /// Subclasses return true to handle the elapse themselves, which suppresses
        /// InactivityTimeoutEvent; the base always returns false.
        /// </summary>
        protected virtual bool SpecialTimerElapsedHandler()
        {
            return false;
        }
    }
}
