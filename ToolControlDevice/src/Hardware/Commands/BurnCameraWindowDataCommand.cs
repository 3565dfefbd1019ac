/*
 * Asks the board to burn camera window data, with an empty payload and an 8-second timeout in
 * place of 2.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class BurnCameraWindowDataCommand : AbstractCommandProvider
	{
		public BurnCameraWindowDataCommand(Action<CommandResults> callback = null) :
			base(HardwareCommands.BurnCameraWindowData, callback, timeoutMillisecs: 8000)
		{
			mPayload = new byte[0];
		}
	}
}
