/*
 * Requests the averaged dewarp tables and decodes a successful reply into column and row arrays
 * sized by SendDewarpAveragesDataCommand, undoing the scaling that class applies when sending.
 * Finished passes the result and both arrays to the data callback once, then clears the callbacks.
 * On error or timeout the arrays are null.
 */
using Common;
using System;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;

namespace ToolControlDevice.Hardware.Commands
{
    public class ReportCameraDewarpAveragesDataCommand : IHardwareCommandProvider
    {
        private Action<CommandResults, double[], double[], Action<CommandResults>> mDataCallback;
        private double[] mDewarpTableX;
        private double[] mDewarpTableY;

        public Action<CommandResults> ResultsCallback { get; set; }

        public string DeviceID { get; set; }

        public HardwareResponseCodes Response { get; private set; }

        public int TimeoutMillisecs { get; set; } = HardwareTimeouts.SHORT;   // short timeout by default
        private CommandResults mResult = CommandResults.Timeout;

        public ReportCameraDewarpAveragesDataCommand(Action<CommandResults, double[], double[], Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }


        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.ReportDewarpTableAverages;
        }


        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }


        public bool ProcessResponse(byte[] responsePayload)
        {
            // 1570 is two header bytes plus the 1280 column bytes and 288 row bytes read below.
            // Any shorter reply is an error.
            if (responsePayload.Length < 1570)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.Success;
                    mDewarpTableX = new double[SendDewarpAveragesDataCommand.NUM_COLUMNS];
                    mDewarpTableY = new double[SendDewarpAveragesDataCommand.NUM_ROWS];
                    // Table bytes start at index 2, right after the response code at index 1.
                    int idx = 2;

                    for (int i = 0; i < SendDewarpAveragesDataCommand.NUM_COLUMNS; i++)
                    {
                        // Each byte is read as signed and divided by 4.0, so 0xFC becomes -4 and
                        // then -1.0.
                        mDewarpTableX[i] = (sbyte)responsePayload[idx] / SendDewarpAveragesDataCommand.DEWARP_SCALE_COLUMN;
                        idx++;
                    }

                    for (int i = 0; i < SendDewarpAveragesDataCommand.NUM_ROWS; i++)
                    {
                        // Rows use a scale of -4.0, so the same byte 0xFC gives 1.0, matching the
                        // negative scale applied when sending.
                        mDewarpTableY[i] = (sbyte)responsePayload[idx] / SendDewarpAveragesDataCommand.DEWARP_SCALE_ROW;
                        idx++;
                    }
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            // Only failures are logged, with the whole payload in hex.
            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            return true;
        }


        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.ReportDewarpTableAverages}: {mResult} (payload {responsePayload.ToHexString()})");
        }


        public void Finished()
        {
            // The data callback is handed ResultsCallback and must call it for a waiting queue to
            // continue.
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mDewarpTableX, mDewarpTableY, ResultsCallback);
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
