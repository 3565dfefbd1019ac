using System;
using System.Windows.Threading;

namespace ToolControlSystem
{
    /// <summary>
    /// Fires an event after a specified delay.
    /// Typical use:
    ///     DelayTimer timer = new DelayTimer();
    ///     timer.DelayExpired += OnDelayExpired;
    ///     timer.StrokeTimer();
    /// Calling StrokeTimer again before the delay expires restarts the delay.
    /// </summary>
    public class DelayTimer
    {
        #region Fields

        private DispatcherTimer mTimer;

        #endregion

        #region Events

        public event Action DelayExpired;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts timer that will fire DelayExpired event after specified delay time.
        /// </summary>
        /// <param name="delay_ms">Delay in milliseconds.</param>
        public void StrokeTimer(int delay_ms = 1000)
        {
            // The timer is created lazily and dropped after each tick, so a call after expiry
            // starts from a fresh instance.
            if (mTimer == null)
            {
                mTimer = new DispatcherTimer();
            }

            // The handler and interval are set only while the timer is stopped; a restart while
            // running keeps the first interval, so a new delay_ms is ignored until expiry.
            if (!mTimer.IsEnabled)
            {
                mTimer.Tick += OnTimerTick;
                mTimer.Interval = new TimeSpan(0, 0, 0, 0, delay_ms);
            }

            // Stop then Start resets the countdown, which gives the restart-on-repeat behaviour.
            mTimer.Stop();
            mTimer.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The timer is torn down before DelayExpired is raised, so a handler may call StrokeTimer
        /// again.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (mTimer != null)
            {
                mTimer.Stop();
                mTimer.Tick -= OnTimerTick;
                mTimer = null;
            }

            DelayExpired?.Invoke();
        }

        #endregion
    }
}
