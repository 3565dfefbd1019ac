/*
 * Requests the lock state with an empty payload and reads the reply's status code and locked flag.
 * On Finished it hands the result and the flag, together with ResultsCallback, to the
 * constructor's callback. With no such callback, it reports only the result to ResultsCallback.
 */
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using System;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    public class GetLockStateCommand : IHardwareCommandProvider
    {
        public int TimeoutMillisecs { get; set; } = 2000;

        public Action<CommandResults> ResultsCallback { get; set; }

        public HardwareResponseCodes Response { get; private set; }

        public string DeviceID { get; set; }

        private Action<CommandResults, bool, Action<CommandResults>> mDataCallback;

        /// <summary>
        /// Starts as Timeout, so Finished reports Timeout if no response was processed.
        /// </summary>
        private CommandResults mResult = CommandResults.Timeout;
        private bool mIsLocked = false;

        public GetLockStateCommand(Action<CommandResults, bool, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }

        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.RequestLockStatus;
        }

        /// <summary>
        /// The lock board request this command sends, which tells the lock state reply's length.
        /// </summary>
        public HardwareCommands LockBoardCommand => GetHardwareCommand();

        public byte[] GetCommandPayload()
        {
            return new byte[] { };
        }

        public bool ProcessResponse(byte[] responsePayload)
        {
            // Needs 3 bytes: byte 1 carries the response code and byte 2 the lock flag, where any
            // nonzero value means locked. Byte 0 is not read.
            if (responsePayload.Length < 3)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.Success;
                    mIsLocked = responsePayload[2] == 0 ? false : true;
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            // Only non-success results are logged, with the payload in hex.
            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            // Returns true for every reply, short or failed ones included.
            return true;
        }

        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.RequestLockStatus}: {mResult} {mIsLocked} (payload {responsePayload.ToHexString()})");
        }

        /// <summary>
        /// Called when the sending of the command has finished, or failed. It is the
        /// responsibility of the implementer to call the ResultsCallback with their own
        /// results.
        /// </summary>
        public void Finished()
        {
            // The data callback receives ResultsCallback so it can report results itself. It is
            // cleared after use, and ResultsCallback is cleared below, so a second Finished call
            // invokes nothing.
            if (mDataCallback != null)
            {
                mDataCallback(mResult, mIsLocked, ResultsCallback);
                mDataCallback = null;
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }
            ResultsCallback = null;
        }
    }
}
