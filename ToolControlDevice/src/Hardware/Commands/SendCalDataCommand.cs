/*
 * Packs optional camera chip settings into a fixed 44-byte payload in which each setting has its
 * own slot. A present setting writes a flag byte of 1, a 0 byte, and its value as two bytes from
 * GetByte(0) and GetByte(1). An absent setting leaves its slot zero, because a new byte array is
 * zero-filled. The flag keeps a present value of 0, written 1, 0, 0, 0, distinct from an absent
 * one, written 0, 0, 0, 0.
 */
using System;
using Common;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Commands
{
    public class SendCalDataCommand : AbstractCommandProvider
    {
        public SendCalDataCommand(CameraCalibrationData.CameraChipConfigData calData, Action<CommandResults> callback = null) : 
            base(HardwareCommands.SendCalData, callback, true, HardwareTimeouts.SHORT) // short timeout by default
        {
            // Slots start at 0, 4, 8, 12, 16, 24, 28, 32, 36 and 40; ShutterWidth alone takes
            // eight bytes.
            mPayload = new byte[44];

            if (calData.RowStart.HasValue)
            {
                mPayload[0] = 1;
                mPayload[1] = 0;
                mPayload[2] = calData.RowStart.Value.GetByte(0);
                mPayload[3] = calData.RowStart.Value.GetByte(1);
            }

            if (calData.ColumnStart.HasValue)
            {
                mPayload[4] = 1;
                mPayload[5] = 0;
                mPayload[6] = calData.ColumnStart.Value.GetByte(0);
                mPayload[7] = calData.ColumnStart.Value.GetByte(1);
            }

            if (calData.RowSize.HasValue)
            {
                mPayload[8] = 1;
                mPayload[9] = 0;
                mPayload[10] = calData.RowSize.Value.GetByte(0);
                mPayload[11] = calData.RowSize.Value.GetByte(1);
            }

            if (calData.ColumnSize.HasValue)
            {
                mPayload[12] = 1;
                mPayload[13] = 0;
                mPayload[14] = calData.ColumnSize.Value.GetByte(0);
                mPayload[15] = calData.ColumnSize.Value.GetByte(1);
            }

            if (calData.ShutterWidth.HasValue)
            {
                // ShutterWidth's first four bytes are written as zeros, so its flag sits at index
                // 20 rather than 16.
                mPayload[16] = 0;
                mPayload[17] = 0;
                mPayload[18] = 0;
                mPayload[19] = 0;
                mPayload[20] = 1;
                mPayload[21] = 0;
                mPayload[22] = calData.ShutterWidth.Value.GetByte(0);
                mPayload[23] = calData.ShutterWidth.Value.GetByte(1);
            }

            // The four gains follow in the order red, green 1, blue, green 2, at indices 24, 28,
            // 32 and 36.
            if (calData.RedGain.HasValue)
            {
                mPayload[24] = 1;
                mPayload[25] = 0;
                mPayload[26] = calData.RedGain.Value.GetByte(0);
                mPayload[27] = calData.RedGain.Value.GetByte(1);
            }

            if (calData.Green1Gain.HasValue)
            {
                mPayload[28] = 1;
                mPayload[29] = 0;
                mPayload[30] = calData.Green1Gain.Value.GetByte(0);
                mPayload[31] = calData.Green1Gain.Value.GetByte(1);
            }

            if (calData.BlueGain.HasValue)
            {
                mPayload[32] = 1;
                mPayload[33] = 0;
                mPayload[34] = calData.BlueGain.Value.GetByte(0);
                mPayload[35] = calData.BlueGain.Value.GetByte(1);
            }

            if (calData.Green2Gain.HasValue)
            {
                mPayload[36] = 1;
                mPayload[37] = 0;
                mPayload[38] = calData.Green2Gain.Value.GetByte(0);
                mPayload[39] = calData.Green2Gain.Value.GetByte(1);
            }
            // TargetIntensity fills bytes 40 to 43, ending exactly at the payload length of 44.
            if (calData.TargetIntensity.HasValue)
            {
                mPayload[40] = 1;
                mPayload[41] = 0;
                mPayload[42] = calData.TargetIntensity.Value.GetByte(0);
                mPayload[43] = calData.TargetIntensity.Value.GetByte(1);
            }

        }
    }
}
