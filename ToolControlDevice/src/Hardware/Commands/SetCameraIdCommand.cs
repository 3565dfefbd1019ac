/*
 * Builds the SetCameraID payload: one slot byte followed by the serial number's bytes from
 * GetByte(0) to GetByte(3).
 */
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using System;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCameraIdCommand : AbstractCommandProvider
    {
        public SetCameraIdCommand(CameraHardwareSlots slotId, int serialNumber, Action<CommandResults> callback) :
                base(HardwareCommands.SetCameraID, callback, true)
        {
            byte nonEmptySlotNum;
            if (slotId == CameraHardwareSlots.Unconfigured)
            {
                nonEmptySlotNum = 0x7F;
            }
            else
            {
                // Slots are sent one lower than their enum value, so a slot valued 1 goes out as
                // 0; Unconfigured is sent as 0x7F instead.
                nonEmptySlotNum = ((byte)((int)slotId - 1));
            }
            mPayload = new byte[] { nonEmptySlotNum, serialNumber.GetByte(0),
                serialNumber.GetByte(1), serialNumber.GetByte(2), serialNumber.GetByte(3) };
        }
    }
}
