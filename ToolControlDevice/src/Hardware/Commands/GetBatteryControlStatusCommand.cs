/*
 * Builds the request for the battery control status command with an empty payload, leaving
 * sending, timeout and response handling to AbstractCommandProvider.
 */
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class GetBatteryControlStatusCommand : AbstractCommandProvider
    {
        public GetBatteryControlStatusCommand(System.Action<CommandResults> callback)
            : base(HardwareCommands.RequestBatteryControlStatus, callback, true, HardwareTimeouts.SHORT) // short timeout by default
        {
            mPayload = new byte[0];
        }
    }
}
