using System;
using Common.Timers;
using static ToolControlSystem.Events;
using Microsoft.Practices.Composite.Events;
using Microsoft.Win32;

namespace ToolControlOperations
{
    /// <summary>
    /// Watches for date change using a OneShotTimer and by monitoring for TimeChanged events.
    /// If date change is detected, generates DateChangedEvent.
    /// </summary>
    public class DateChangeMonitor
    {
        /// <summary>
        /// Reset after every check and on each system time change, so it always points at the next
        /// midnight plus a small grace period.
        /// </summary>
        private OneShotTimer mTimer;       // The timer will expire at midnight for the current day.
        /// <summary>
        /// Date only (time part zero); compared against today's date to decide whether
        /// DateChangedEvent is published.
        /// </summary>
        private DateTime mLastDate;
        private readonly IEventAggregator mEventManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventManager"></param>
        public DateChangeMonitor(IEventAggregator eventManager)
        {
            Common.Log.Write("Initializing DateChangeMonitor");

            mEventManager = eventManager;
            mLastDate = DateTime.Now.Date;

            // The 1000 ms interval is replaced by SetupTimerForTomorrow before the constructor
            // returns.
            mTimer = new OneShotTimer(OnDateChangeTimerElapsed, 1000);

            // Handlers subscribed to this static event keep the instance alive until Dispose
            // unsubscribes it.
            SystemEvents.TimeChanged += OnSystemEventsTimeChanged;

            SetupTimerForTomorrow();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Common.Log.Write("Disposing DateChangeMonitor");

            SystemEvents.TimeChanged -= OnSystemEventsTimeChanged;
            
            if (mTimer != null)
            {
                mTimer.Dispose();
                mTimer = null;
            }
        }

        /// <summary>
        /// Handler for the date change timer expiring.
        /// </summary>
        private void OnDateChangeTimerElapsed()
        {
            Common.Log.Write("Date Change Timer Elapsed");
            CheckForDateChange();
        }

        /// <summary>
        /// Checks to see if the date has changed and if so publishes the change event
        /// </summary>
        private void CheckForDateChange()
        {
            // A clock moved back a day also counts as a change, because only inequality is tested.
            if (mLastDate.Date != DateTime.Now.Date)
            {
                Common.Log.Write("Date Change Detected");
                mLastDate = DateTime.Now.Date;
                mEventManager.GetEvent<DateChangedEvent>().Publish(new object());
            }

            // Always reset the timer for tomorrow when checking for a date change
            SetupTimerForTomorrow();
        }
        
        /// <summary>
        /// Handler for system event's time changed event.
        /// </summary>
        private void OnSystemEventsTimeChanged(object sender, EventArgs e)
        {
            // Always just check for the date change, and only log if it is detected.
            Common.Log.Write(Common.Log.Type.Warning, "System time change event detected");

            // Published on every system time change, even when the date stays the same.
            mEventManager.GetEvent<UserChangedTimeEvent>().Publish(new object());

            // Below handles user date change (in addition to actual time changes)
            CheckForDateChange();
        }

        /// <summary>
        /// Sets up the timer to expire at tomorrow's midnight
        /// </summary>
        private void SetupTimerForTomorrow()
        {
            // Stop before restarting so a reschedule from the time-changed handler never leaves
            // two pending expiries.
            mTimer.Stop();
            
            var now = DateTime.Now;
            var tomorrow = now.Date.AddDays(1);

            // Give it 10ms of grace to clear for next check
            mTimer.Start((int)((tomorrow - now).TotalMilliseconds + 10));

            // Example: 23:00 gives 3,600,010 ms, logged as 60.0 minutes. If Interval is an integer
            // type the division truncates before formatting.
            Common.Log.Write("Date Change timer will expire in {0:F1} minutes", mTimer.Interval / 60000);
        }
    }
}
