/*
 * Asks the hardware to take an image, sending an empty payload with a long timeout, and turns a
 * successful reply into a CalibrationImage for the data callback. Finished delivers the result
 * once and clears both callbacks. Without a processed reply it reports Timeout and a null image.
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
    public class TakeImageCommand : IHardwareCommandProvider
    {
        private Action<CommandResults, CalibrationImage, Action<CommandResults>> mDataCallback;
        private CalibrationImage mCalibrationImage;

        public Action<CommandResults> ResultsCallback { get; set; }

        public string DeviceID { get; set; }

        public HardwareResponseCodes Response { get; private set; }

        public int TimeoutMillisecs { get; set; } = HardwareTimeouts.LONG;
        private CommandResults mResult = CommandResults.Timeout;

        public TakeImageCommand(Action<CommandResults, CalibrationImage, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }


        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.TakeImage;
        }


        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }


        public bool ProcessResponse(byte[] responsePayload)
        {
            // Byte 0 and the response code at byte 1 are the minimum; any shorter reply is an
            // error.
            if (responsePayload.Length < 2)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                // Byte 0 minus one gives the length handed to CalibrationImage, so 200 gives 199.
                // The image bytes start at index 2, and the two counts are not compared here.
                int cameraCalDataLength = responsePayload[0] - 2 + 1;
                Response = (HardwareResponseCodes)responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.Success;
                    mCalibrationImage = new CalibrationImage(responsePayload.Skip(2).ToArray(), cameraCalDataLength);
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            // Only failures are logged, and only the payload length.
            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            return true;
        }


        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.TakeImage}: {mResult} (payload length {responsePayload.Length})");
        }


        public void Finished()
        {
            // The data callback receives ResultsCallback and must call it for a waiting
            // HardwareCommandQueue to continue. After a failure the image is null.
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mCalibrationImage, ResultsCallback);
                mDataCallback = null;
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }

            // Clearing this makes a second Finished call silent.
            ResultsCallback = null;
        }

    }


}
