using System;
using System.Text;
using System.Threading;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.HardwareInterfaces.RFIDeas;

namespace ToolControlGUI.HardwareInterfaces
{
    /// <summary>
    /// Polls the badge reader and publishes each card read as a UserScanReceivedEvent, formatted by
    /// the BadgeFormatter that the reader's configuration gives. The same badge read again within
    /// REPEAT_WINDOW_MS of the last read is published as a repeated scan. With no reader attached
    /// the scanner stays idle.
    /// </summary>
    public class RFIDeasBadgeScanner : IDisposable
    {
        private const int POLL_INTERVAL_MS = 250;
        private const int REPEAT_WINDOW_MS = 2000;
        private const short MAX_BUFFER_SIZE = 32;

        private readonly object mLock = new object();
        private readonly IEventAggregator mEventManager;
        private readonly IRFIdeasHw mHw;
        private readonly BadgeFormatter mFormatter;
        private readonly Timer mPollTimer;
        private string mLastBadge;
        private DateTime mLastReadUtc;

        public RFIDeasBadgeScanner(IEventAggregator eventManager)
            : this(eventManager, new RFIdeasHw())
        {
        }

        internal RFIDeasBadgeScanner(IEventAggregator eventManager, IRFIdeasHw hw)
        {
            mEventManager = eventManager;
            mHw = hw;
            if (!mHw.Connect())
            {
                Log.Write("No RFIDeas badge reader connected");
                return;
            }

            var sb = new StringBuilder();
            mFormatter = mHw.LogReaderConfigInfo(true, sb);
            Log.Write("RFIDeas badge reader: " + sb);
            mPollTimer = new Timer(Poll, null, 0, POLL_INTERVAL_MS);
        }

        private void Poll(object state)
        {
            // A tick that finds the previous one still reading is skipped.
            if (!Monitor.TryEnter(mLock))
            {
                return;
            }
            try
            {
                int numBits = mHw.GetIdNumBits(MAX_BUFFER_SIZE);
                if (numBits <= 0)
                {
                    return;
                }
                var idBytes = new byte[(numBits + 7) / 8];
                for (short i = 0; i < idBytes.Length; i++)
                {
                    idBytes[i] = mHw.GetIdByte(i);
                }

                DateTime now = DateTime.UtcNow;
                UserScanData scan = mFormatter?.GetScanData(idBytes, numBits);
                if (scan == null)
                {
                    Log.Write($"Badge read of {numBits} bits refused by the badge format");
                    return;
                }
                bool repeated = scan.ScanValue == mLastBadge && (now - mLastReadUtc).TotalMilliseconds < REPEAT_WINDOW_MS;
                mLastBadge = scan.ScanValue;
                mLastReadUtc = now;
                mEventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(scan.ScanValue, scan.ScanSource, repeated));
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }

        public void Dispose()
        {
            mPollTimer?.Dispose();
            lock (mLock)
            {
                mHw.Disconnect();
            }
        }
    }
}
