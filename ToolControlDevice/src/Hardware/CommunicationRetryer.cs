using System;
using System.Threading;
using Common;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// Sends a command and waits for its reply: when no CommandWasSuccessful comes within the
    /// timeout the command is sent again, until the given number of attempts (the first send
    /// included) is used up; then the failure action runs. One command is watched at a time, a new
    /// send replaces the one waiting.
    /// </summary>
    public class CommunicationRetryer : IDisposable
    {
        private readonly int mAttempts;
        private readonly string mIdentity;
        private readonly object mLock = new object();

        private Timer mTimer;
        private Action mSend;
        private Action mOnFailed;
        private int mTimeoutMillisecs;
        private int mAttemptsLeft;
        private int mGeneration;

        public CommunicationRetryer(int attempts, string identity)
        {
            mAttempts = attempts;
            mIdentity = identity;
        }

        public void SendCommandWithRetry(Action send, Action onFailed, int timeoutMillisecs)
        {
            lock (mLock)
            {
                Clear();
                mSend = send;
                mOnFailed = onFailed;
                mTimeoutMillisecs = timeoutMillisecs;
                mAttemptsLeft = Math.Max(1, mAttempts);
            }
            SendAttempt();
        }

        /// <summary>
        /// The reply arrived: the command is no longer watched.
        /// </summary>
        public void CommandWasSuccessful()
        {
            lock (mLock)
            {
                Clear();
            }
        }

        public void Dispose()
        {
            CommandWasSuccessful();
        }

        private void SendAttempt()
        {
            Action send;
            lock (mLock)
            {
                if (mSend == null)
                {
                    return;
                }
                mAttemptsLeft--;
                send = mSend;
                // The timer runs before the send, so a reply that comes at once still finds it.
                int generation = mGeneration;
                mTimer = new Timer(x => OnTimeout(generation), null, mTimeoutMillisecs, Timeout.Infinite);
            }

            try
            {
                send();
            }
            catch (Exception e)
            {
                // Not sent (e.g. no connection): the timeout handles it like a lost reply.
                Log.Write($"{mIdentity}: {e.Message}");
            }
        }

        private void OnTimeout(int generation)
        {
            Action onFailed = null;
            lock (mLock)
            {
                if (generation != mGeneration || mSend == null)
                {
                    return;
                }
                mTimer?.Dispose();
                mTimer = null;
                if (mAttemptsLeft <= 0)
                {
                    onFailed = mOnFailed;
                    Clear();
                }
            }

            if (onFailed != null)
            {
                Log.Write(Log.Type.Warning, $"{mIdentity}: no response after {mAttempts} attempt(s)");
                onFailed();
            }
            else
            {
                Log.Write(Log.Type.Warning, $"{mIdentity}: no response, retrying");
                SendAttempt();
            }
        }

        private void Clear()
        {
            mGeneration++;
            mSend = null;
            mOnFailed = null;
            mTimer?.Dispose();
            mTimer = null;
        }
    }
}
