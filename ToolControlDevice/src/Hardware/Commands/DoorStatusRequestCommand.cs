/*
 * Requests the door status from the board with an empty payload and the default two-second
 * timeout.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class DoorStatusRequestCommand : AbstractCommandProvider
	{
		public DoorStatusRequestCommand(Action<CommandResults> callback = null) :
			base(HardwareCommands.DoorStatus, callback)
		{
			mPayload = new byte[0];
		}
	}
}
