/*
 * Requests camera calibration data with an empty payload and turns a successful reply into a
 * CameraCalibrationData object for the data callback. Finished delivers the result once, then
 * clears both callbacks, so a repeated call does nothing. If no reply is processed, the callback
 * receives Timeout and null data.
 */
using Common;
using System;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;

namespace ToolControlDevice.Hardware.Commands
{
    public class ReportCameraCalibrationDataCommand : IHardwareCommandProvider
    {
        private Action<CommandResults, CameraCalibrationData, Action<CommandResults>> mDataCallback;
        private CameraCalibrationData mCameraCalibrationData;

        public Action<CommandResults> ResultsCallback { get; set; }

        public string DeviceID { get; set; }

        public HardwareResponseCodes Response { get; private set; }

        public int TimeoutMillisecs { get; set; } = HardwareTimeouts.SHORT;   // short timeout by default
        private CommandResults mResult = CommandResults.Timeout;

        public ReportCameraCalibrationDataCommand(Action<CommandResults, CameraCalibrationData, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }


        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.ReportCalibrationData;
        }


        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }


        public bool ProcessResponse(byte[] responsePayload)
        {
            // At least byte 0 and the response code at byte 1 are needed.
            if (responsePayload.Length < 2)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                // The length is byte 0 minus one, so a first byte of 50 gives 49. It is passed
                // with the bytes from index 2 onward and is not compared with their count here.
                int cameraCalDataLength = responsePayload[0] - 2 + 1;
                Response = (HardwareResponseCodes)responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.Success;
                    mCameraCalibrationData = new CameraCalibrationData(responsePayload.Skip(2).ToArray(), cameraCalDataLength);
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            // Only failures are logged, and only the payload length, not its bytes.
            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            return true;
        }


        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.ReportCalibrationData}: {mResult} (payload length {responsePayload.Length})");
        }


        public void Finished()
        {
            // The data callback receives ResultsCallback and must invoke it for a waiting queue to
            // continue. After an error the data argument is null.
            if(mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mCameraCalibrationData, ResultsCallback);
                mDataCallback = null;
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }

            // Clearing this after either branch makes a second Finished call report nothing.
            ResultsCallback = null;
        }

    }


}
