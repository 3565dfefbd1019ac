/*
 * Sends BootLoaderExecute with a single byte equal to Bootloader.BOOT_EXECUTE_CONFIRM_BYTE, the
 * same command the bootloader sends through SendBootExecuteCommand.
 */
using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class RebootCommand : AbstractCommandProvider
    {
        public RebootCommand(Action<CommandResults> callback) : base(HardwareCommands.BootLoaderExecute, callback, false)
        {
            mPayload = new byte[] { 0xA3 };
        }
    }
}
