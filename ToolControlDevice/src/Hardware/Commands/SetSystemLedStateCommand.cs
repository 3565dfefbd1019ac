/*
 * Builds the SetSystemLEDs payload: 1 or 0 for on or off, then 0x41 for the front LEDs or 0x40
 * otherwise.
 */
using ToolControlHardware.Communication.Commands;
using System;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetSystemLedStateCommand : AbstractCommandProvider
    {
        public SetSystemLedStateCommand(bool isFrontLeds, bool isOn, Action<CommandResults> callback) :
            base(HardwareCommands.SetSystemLEDs, callback, true)
        {
            mPayload = new byte[] { (byte)(isOn ? 0x01 : 0x00),
                                        (byte)(isFrontLeds ? 0x41 : 0x40)};
        }
    }
}
