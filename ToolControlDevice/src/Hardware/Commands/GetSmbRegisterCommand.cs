/*
 * Reads a 16-bit register from an SMB target on a chosen charge circuit. The three-byte payload
 * names the circuit, the device and the register command. A successful reply yields the value that
 * Finished hands to the data callback. Until a successful reply arrives, Finished reports Timeout
 * with a value of -1.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Interfaces;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    public class GetSmbRegisterCommand : GetSmbRegister, IHardwareCommandProvider
    {
        private byte[] mPayload;
        private System.Action<CommandResults, int, System.Action<CommandResults>> mDataCallback;
        public System.Action<CommandResults> ResultsCallback { get; set; }

        public HardwareResponseCodes Response { get; private set; }

        public string DeviceID { get; set; }

        public int TimeoutMillisecs { get; set; } = HardwareTimeouts.SHORT;   // short timeout by default
        /// <summary>
        /// -1 marks that no value was read, and it stays -1 on every error path.
        /// </summary>
        private int mRegisterValue = -1;
        private CommandResults mResult = CommandResults.Timeout;

        public GetSmbRegisterCommand(ChargeCircuit circuit, SmbTargetDevices device, int command, Action<CommandResults, int, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
            mPayload = new byte[] { (byte)circuit, (byte)device, (byte)command };
        }


        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.ReadChargerRegister;
        }


        public byte[] GetCommandPayload()
        {
            return mPayload;
        }


        public void Finished()
        {
            // The data callback receives ResultsCallback and is responsible for calling it so that
            // a waiting queue continues.
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mRegisterValue, ResultsCallback);
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }
        }


        public bool ProcessResponse(byte[] responsePayload)
        {
            // Four bytes are needed: the response code at index 1 and the value in indices 2 and
            // 3.
            if (responsePayload.Length < 4)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.Success;
                    // Little-endian: 0x34 at index 2 and 0x12 at index 3 give 0x1234, which is
                    // 4660.
                    mRegisterValue = (int)responsePayload[2] + ((int)responsePayload[3] << 8);
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            // Every reply is logged along with the register value, which is still -1 after a
            // failure.
            LogResult(responsePayload);
            return true;
        }


        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.ReadChargerRegister}: {mResult} {mRegisterValue} (payload {responsePayload.ToHexString()})");
        }
    }
}
