/*
 * Validates the camera and drawer counts and builds the SetSystemConfiguration payload from them
 * and from zero-based drawer positions.
 */
using System;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCameraSystemConfigCommand : AbstractCommandProvider
    {
        private const int MAX_NUM_CAMERAS = 6;
        private const int MAX_DRAWER_VALUE = 14;

        public SetCameraSystemConfigCommand(int numCameras, int numDrawers, byte[] drawerPositionsOneIndexed,
            Action<CommandResults> callback) :
                base(HardwareCommands.SetSystemConfiguration, callback, true)
        {
            // The camera count is checked only against its maximum of 6.
            if(numCameras > MAX_NUM_CAMERAS)
            {
                throw new ArgumentException(
                    $"{nameof(numCameras)} value of {numCameras} exceeds the maximum value of " +
                        $"{MAX_NUM_CAMERAS}");
            }

            if(numDrawers > MAX_DRAWER_VALUE)
            {
                throw new ArgumentException(
                $"{nameof(numDrawers)} value of {numDrawers} exceeds the maximum value of " +
                    $"{MAX_DRAWER_VALUE}");
            }

            if(numDrawers < 0)
            {
                throw new ArgumentException(
                $"{nameof(numDrawers)} value of {numDrawers} is less than minumum value of 0");
            }
            
            // The array must have exactly numDrawers entries, so an empty array is valid only with
            // zero drawers.
            if(drawerPositionsOneIndexed.Length != numDrawers)
            {
                throw new ArgumentException($"{nameof(drawerPositionsOneIndexed)} array length must match value of {nameof(numDrawers)}");
            }

            // Positions are one-based, from 1 to 14; the payload stores each one minus one, giving
            // 0 to 13.
            if(drawerPositionsOneIndexed.Any(dp => dp < 1 || dp > MAX_DRAWER_VALUE))
            {
                throw new ArgumentException($"Invalid drawer position value is outside valid range");
            }

            // Byte 0 holds the camera count and byte 4 the drawer count. Bytes 1 to 3 and 5 to 7
            // stay zero, and positions start at byte 8. Four cameras with positions {1, 3} give
            // {4,0,0,0,2,0,0,0,0,2}.
            mPayload = new byte[8 + drawerPositionsOneIndexed.Length];

            int byteIndex = 0;
            mPayload[byteIndex] = (byte)numCameras;
            byteIndex += 4;

            mPayload[byteIndex] = (byte)numDrawers;
            byteIndex += 4;

            for(int i = 0; i < drawerPositionsOneIndexed.Length; ++i)
            {
                mPayload[byteIndex++] = (byte)(drawerPositionsOneIndexed[i] - 1);
            }
        }
    }
}
