using System;
using System.Threading;
using Common;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// A timeout that counts down in whole seconds and reports the wait once a second, as
    /// "message (seconds left)", through the status callback; at zero it calls the expired
    /// callback once. StartTimer starts a new countdown at any time, also from inside either
    /// callback; StopTimer ends it without calling anything.
    /// </summary>
    public class TimerWithStatusUpdate : IDisposable
    {
        private readonly object mLock = new object();
        private readonly Timer mTimer;
        private int mGeneration;
        private int mSecondsLeft;
        private string mMessage;
        private Action<string> mStatusUpdate;
        private Action mExpired;
        private bool mDisposed;

        public TimerWithStatusUpdate()
        {
            mTimer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void StartTimer(int seconds, string message, Action<string> statusUpdate, Action expired)
        {
            int generation;
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }
                generation = ++mGeneration;
                mSecondsLeft = seconds;
                mMessage = message;
                mStatusUpdate = statusUpdate;
                mExpired = expired;
                mTimer.Change(1000, 1000);
            }
            Report(generation, statusUpdate, message, seconds);
        }

        public void StopTimer()
        {
            lock (mLock)
            {
                mGeneration++;
                if (!mDisposed)
                {
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        private void OnTick(object state)
        {
            int generation;
            int secondsLeft;
            string message;
            Action<string> statusUpdate;
            Action expired = null;
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }
                generation = mGeneration;
                secondsLeft = --mSecondsLeft;
                message = mMessage;
                statusUpdate = mStatusUpdate;
                if (secondsLeft <= 0)
                {
                    // The countdown is over: later ticks of this countdown are dropped.
                    mGeneration++;
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    expired = mExpired;
                }
            }

            if (expired != null)
            {
                try
                {
                    expired();
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
            else
            {
                Report(generation, statusUpdate, message, secondsLeft);
            }
        }

        private void Report(int generation, Action<string> statusUpdate, string message, int secondsLeft)
        {
            lock (mLock)
            {
                if (generation != mGeneration)
                {
                    return;
                }
            }
            try
            {
                statusUpdate?.Invoke($"{message} ({secondsLeft})");
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mGeneration++;
                mDisposed = true;
                mTimer.Dispose();
            }
        }
    }
}
