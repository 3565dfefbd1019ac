/*
 * Sends SetSystemMode with the mode's enum value as a single byte, and sets a 6000 ms timeout
 * after the base constructor has run.
 */
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Interfaces;
using System;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetSystemModeCommand : AbstractCommandProvider
    {
        public SetSystemModeCommand(SystemModes newMode, Action<CommandResults> callback) :
            base(HardwareCommands.SetSystemMode, callback, true)
        {
            mPayload = new byte[] { (byte)newMode };
            TimeoutMillisecs = 6000;
        }
    }
}
