/*
 * Reads the relay state by sending one fixed byte under the same RelayState command code that
 * SetRelayStateCommand uses. It parses the reply into a result and an open flag, and Finished
 * reports both. If ProcessResponse never runs, Finished reports the initial Timeout result.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Interfaces;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    public class GetRelayStateCommand : IHardwareCommandProvider
    {
        private byte[] mPayload;
        private System.Action<CommandResults, bool, System.Action<CommandResults>> mDataCallback;
        public System.Action<CommandResults> ResultsCallback { get; set; }

        public HardwareResponseCodes Response { get; private set; }

        public string DeviceID { get; set; }

        /// <summary>
        /// Stays false unless a successful reply is parsed, so an error reports the relay as not
        /// open.
        /// </summary>
        private bool mIsOpen = false;
        private CommandResults mResult = CommandResults.Timeout;

        public int TimeoutMillisecs { get; set; } = HardwareTimeouts.SHORT;   // short timeout by default

        public GetRelayStateCommand(Action<CommandResults, bool, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
            mPayload = new byte[] { 0xFF };
        }


        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.RelayState;
        }


        public byte[] GetCommandPayload()
        {
            return mPayload;
        }


        public void Finished()
        {
            // The data callback is handed ResultsCallback and must invoke it itself for a queue
            // waiting on this command to move on. Without a data callback the result goes straight
            // to ResultsCallback.
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mIsOpen, ResultsCallback);
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }
        }


        public bool ProcessResponse(byte[] responsePayload)
        {
            // A reply shorter than three bytes lacks the state byte at index 2 and counts as
            // Error. It is still logged, and true is still returned.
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
                    // A state byte of 0 means open; any other value, for example 1, means closed.
                    mIsOpen = responsePayload[2] == 0 ? true : false;
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            LogResult(responsePayload);
            return true;
        }


        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.RelayState}: {mResult} {mIsOpen} (payload {responsePayload.ToHexString()})");
        }
    }
}
