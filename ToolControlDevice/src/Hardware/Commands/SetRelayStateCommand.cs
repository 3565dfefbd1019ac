/*
 * Sets the relay with a one-byte RelayState payload: 1 for closed and 0 for open, matching
 * GetRelayStateCommand, which reads 0 as open.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class SetRelayStateCommand: AbstractCommandProvider
	{
		public SetRelayStateCommand(bool relayIsClosed, Action<CommandResults> callback) : 
			base(HardwareCommands.RelayState, callback, true, HardwareTimeouts.SHORT ) // short timeout by default
		{
			mPayload = new byte[] { (byte) (relayIsClosed ? 1 : 0) };
		}
	}
}
