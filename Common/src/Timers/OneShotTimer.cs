using System;
using System.Threading;

namespace Common.Timers
{
    /// <summary>
    /// A timer that fires once, on a worker thread, after its interval. Start and Reset start the
    /// countdown again from now, so repeated calls (e.g. one per keystroke) delay the callback until
    /// the calls stop for a full interval.
    /// </summary>
    public class OneShotTimer : IDisposable
    {
        private readonly Action<object> mCallback;
        private readonly object mLock = new object();
        private readonly Timer mTimer;
        private bool mEnabled;
        private bool mDisposed;
        private DateTime mDueUtc;

        public OneShotTimer(Action callback, int intervalMilliseconds)
            : this(state => callback(), intervalMilliseconds)
        {
        }

        /// <summary>
        /// The callback is handed this timer.
        /// </summary>
        public OneShotTimer(Action<object> callback, int intervalMilliseconds)
        {
            mCallback = callback;
            Interval = intervalMilliseconds;
            mTimer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Milliseconds from Start to the callback.
        /// </summary>
        public double Interval { get; private set; }

        /// <summary>
        /// True from Start until the callback runs or Stop is called.
        /// </summary>
        public bool Enabled
        {
            get { lock (mLock) { return mEnabled; } }
        }

        public void Start()
        {
            Start((int)Interval);
        }

        public void Start(int intervalMilliseconds)
        {
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }

                Interval = intervalMilliseconds;
                mEnabled = true;
                mDueUtc = DateTime.UtcNow.AddMilliseconds(Math.Max(0, intervalMilliseconds));
                mTimer.Change(Math.Max(0, intervalMilliseconds), Timeout.Infinite);
            }
        }

        public void Reset(int intervalMilliseconds)
        {
            Start(intervalMilliseconds);
        }

        public void Stop()
        {
            lock (mLock)
            {
                mEnabled = false;
                if (!mDisposed)
                {
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mEnabled = false;
                mDisposed = true;
                mTimer.Dispose();
            }
        }

        private void OnTimer(object state)
        {
            lock (mLock)
            {
                // A firing that was already on its way when Start was called again comes before
                // the new due time; the timer has been set for that time, so this one is dropped.
                if (!mEnabled || mDisposed || DateTime.UtcNow.AddMilliseconds(20) < mDueUtc)
                {
                    return;
                }
                mEnabled = false;
            }

            try
            {
                mCallback(this);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
    }
}
