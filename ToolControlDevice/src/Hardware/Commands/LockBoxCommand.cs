/*
 * Sends LockBox with a single zero byte as payload and the default timeout and logging.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class LockBoxCommand : AbstractCommandProvider
	{
		public LockBoxCommand(Action<CommandResults> callback) :
			base(HardwareCommands.LockBox, callback)
		{
			mPayload = new byte[1]{ 0x00 };
		}
	}
}
