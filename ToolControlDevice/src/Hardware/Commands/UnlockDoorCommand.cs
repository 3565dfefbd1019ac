using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Sends LockBox with a single 0x01 byte, the unlock argument.
    /// </summary>
    public class UnlockDoorCommand : AbstractCommandProvider
    {
        public UnlockDoorCommand(Action<CommandResults> callback) : 
            base(HardwareCommands.LockBox, callback, true)
        {
            mPayload = new byte[] { 0x01 };
        }
    }
}
