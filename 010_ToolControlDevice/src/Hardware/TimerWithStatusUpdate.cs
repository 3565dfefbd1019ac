using System;
using System.Threading;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// A countdown of whole seconds for the hardware waits (connect, reboot, power settle): each
    /// second the message goes to the status action with the seconds left, and when none are left
    /// the expiry action runs once. Starting again replaces a running countdown; a stopped one
    /// calls nothing more.
    /// </summary>
    public class TimerWithStatusUpdate : IDisposable
    {
        private readonly object mLock = new object();
        private Timer mTimer;
        private int mGeneration;
        private int mSecondsLeft;
        private string mMessage;
        private Action<string> mStatusUpdate;
        private Action mOnExpired;

        public void StartTimer(int seconds, string message, Action<string> statusUpdate, Action onExpired)
        {
            lock (mLock)
            {
                StopTimer();
                mSecondsLeft = seconds;
                mMessage = message;
                mStatusUpdate = statusUpdate;
                mOnExpired = onExpired;
                int generation = mGeneration;
                mTimer = new Timer(x => OnTick(generation), null, 0, 1000);
            }
        }

        public void StopTimer()
        {
            lock (mLock)
            {
                mGeneration++;
                mTimer?.Dispose();
                mTimer = null;
            }
        }

        public void Dispose()
        {
            StopTimer();
        }

        private void OnTick(int generation)
        {
            Action<string> statusUpdate = null;
            Action onExpired = null;
            string status = null;
            lock (mLock)
            {
                if (generation != mGeneration)
                {
                    return;
                }
                if (mSecondsLeft > 0)
                {
                    status = $"{mMessage} ({mSecondsLeft})";
                    statusUpdate = mStatusUpdate;
                    mSecondsLeft--;
                }
                else
                {
                    onExpired = mOnExpired;
                    StopTimer();
                }
            }

            statusUpdate?.Invoke(status);
            onExpired?.Invoke();
        }
    }
}
