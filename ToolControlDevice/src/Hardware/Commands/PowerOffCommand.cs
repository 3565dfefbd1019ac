/*
 * Builds a SetPowerState request whose payload is two fixed bytes followed by
 * shutdownDelaySeconds, split into bytes by GetByte(0) and GetByte(1).
 */
using System;
using ToolControlHardware.Communication.Commands;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    public class PowerOffCommand : AbstractCommandProvider
    {
        public PowerOffCommand(int shutdownDelaySeconds, Action<CommandResults> callback)
            : base(HardwareCommands.SetPowerState, callback, true, HardwareTimeouts.SHORT) // short timeout by default
        {
            mPayload = new byte[] { 0x30, 0x00, shutdownDelaySeconds.GetByte(0), shutdownDelaySeconds.GetByte(1) };
        }
    }
}
