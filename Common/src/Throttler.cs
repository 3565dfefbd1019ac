using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Runs an action on a worker thread at most once per interval, however often it is requested.
    /// The first request runs at once; requests made while the action runs, or within the interval
    /// after a run started, are merged into one run when the interval is over. An immediate request
    /// skips the wait but never overlaps a running action. While <see cref="SuspendAction"/> is set,
    /// requests are only remembered; clearing it runs the remembered request.
    /// </summary>
    public class Throttler : IDisposable
    {
        private readonly Action mAction;
        private readonly int mIntervalMilliseconds;
        private readonly object mLock = new object();
        private readonly Timer mTimer;
        private DateTime mLastRunUtc = DateTime.MinValue;
        private DateTime mDueUtc;
        private bool mScheduled;
        private bool mRequestPending;
        private bool mActionActive;
        private bool mSuspendAction;
        private bool mDisposed;

        public Throttler(Action action, int intervalMilliseconds)
        {
            mAction = action;
            mIntervalMilliseconds = intervalMilliseconds;
            mTimer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// True while the action is running.
        /// </summary>
        public bool ActionActive
        {
            get { lock (mLock) { return mActionActive; } }
        }

        public bool SuspendAction
        {
            get { lock (mLock) { return mSuspendAction; } }
            set
            {
                lock (mLock)
                {
                    mSuspendAction = value;
                    if (!value && mRequestPending && !mActionActive)
                    {
                        Schedule(false);
                    }
                }
            }
        }

        public void RequestAction(bool immediate = false)
        {
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }

                mRequestPending = true;
                // A running action schedules the pending request itself when it ends.
                if (!mSuspendAction && !mActionActive)
                {
                    Schedule(immediate);
                }
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mDisposed = true;
                mRequestPending = false;
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Sets the timer for the next run; an earlier due time already set is kept. Called under the lock.
        /// </summary>
        private void Schedule(bool immediate)
        {
            DateTime now = DateTime.UtcNow;
            DateTime due = immediate ? now : mLastRunUtc.AddMilliseconds(mIntervalMilliseconds);
            if (due < now)
            {
                due = now;
            }

            if (!mScheduled || due < mDueUtc)
            {
                mScheduled = true;
                mDueUtc = due;
                mTimer.Change((long)(due - now).TotalMilliseconds, Timeout.Infinite);
            }
        }

        private void OnTimer(object state)
        {
            lock (mLock)
            {
                mScheduled = false;
                if (mDisposed || mSuspendAction || mActionActive || !mRequestPending)
                {
                    return;
                }
                mRequestPending = false;
                mActionActive = true;
                mLastRunUtc = DateTime.UtcNow;
            }

            try
            {
                mAction();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                lock (mLock)
                {
                    mActionActive = false;
                    if (mRequestPending && !mSuspendAction && !mDisposed)
                    {
                        Schedule(false);
                    }
                }
            }
        }
    }
}
