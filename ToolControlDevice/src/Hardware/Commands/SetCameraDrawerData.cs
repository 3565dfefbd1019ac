/*
 * Encodes one drawer's camera data as a 21-byte payload. It holds a drawer id byte, then the fid
 * spacing and offset as two bytes each, then an affine transform's cosine, sine and two deltas as
 * four bytes each. Real values become fixed point with 8, 30 or 2 fractional bits.
 */
using System;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCameraDrawerData : AbstractCommandProvider
    {
        public SetCameraDrawerData(int drawerId, double fidSpacing, int offset, CameraCalibrationData.AffineTransform rcp, Action<CommandResults> callback = null) : 
            base(HardwareCommands.SetCameraDrawerData, callback, true, HardwareTimeouts.LONG) // long timeout due to erase flash
        {
            mPayload = new byte[21];
            mPayload[0] = (byte)drawerId;

            // With 8 fractional bits a spacing of 2.5 becomes 640, and only its first two bytes
            // are sent.
            int fs = ToFixedPoint(fidSpacing, 8);
            mPayload[1] = fs.GetByte(0);
            mPayload[2] = fs.GetByte(1);

            mPayload[3] = offset.GetByte(0);
            mPayload[4] = offset.GetByte(1);

            // With 30 fractional bits, 1.0 maps to 1073741824 and 0.5 to 536870912.
            int cRcpCosine = ToFixedPoint(rcp.Cosine, 30);
            mPayload[5] = cRcpCosine.GetByte(0);
            mPayload[6] = cRcpCosine.GetByte(1);
            mPayload[7] = cRcpCosine.GetByte(2);
            mPayload[8] = cRcpCosine.GetByte(3);

            int cRcpSine = ToFixedPoint(rcp.Sine, 30);
            mPayload[9] = cRcpSine.GetByte(0);
            mPayload[10] = cRcpSine.GetByte(1);
            mPayload[11] = cRcpSine.GetByte(2);
            mPayload[12] = cRcpSine.GetByte(3);

            int cRcpDeltaX = ToFixedPoint(rcp.DeltaX, 2);
            mPayload[13] = cRcpDeltaX.GetByte(0);
            mPayload[14] = cRcpDeltaX.GetByte(1);
            mPayload[15] = cRcpDeltaX.GetByte(2);
            mPayload[16] = cRcpDeltaX.GetByte(3);

            int cRcpDeltaY = ToFixedPoint(rcp.DeltaY, 2);
            mPayload[17] = cRcpDeltaY.GetByte(0);
            mPayload[18] = cRcpDeltaY.GetByte(1);
            mPayload[19] = cRcpDeltaY.GetByte(2);
            mPayload[20] = cRcpDeltaY.GetByte(3);
        }


        private int ToFixedPoint(double dValue, int decimalPlaces)
        {
            // Math.Round rounds midpoints to even here, so 0.625 with 2 bits gives 2.5, which is
            // stored as 2.
            return (int)Math.Round(dValue * Math.Pow(2.0, decimalPlaces));
        }
    }

}
