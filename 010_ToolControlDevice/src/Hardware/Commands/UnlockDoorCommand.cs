using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Sends UnlockDoor with a single 0x01 byte.
    /// </summary>
    public class UnlockDoorCommand : AbstractCommandProvider
    {
        public UnlockDoorCommand(Action<CommandResults> callback) : 
            base(HardwareCommands.UnlockDoor, callback, true)
        {
            mPayload = new byte[] { 0x01 };
        }
    }
}
