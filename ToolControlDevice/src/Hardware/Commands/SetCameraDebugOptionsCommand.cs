/*
 * Builds a six-byte SetCameraDebugOptions payload that is fixed except for index 2, which is 1
 * when paintRois is set and 0 otherwise.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class SetCameraDebugOptionsCommand : AbstractCommandProvider
	{
		public SetCameraDebugOptionsCommand(bool paintRois, Action<CommandResults> callback) :
			base(HardwareCommands.SetCameraDebugOptions, callback, true, HardwareTimeouts.SHORT) // short timeout by default
		{
			mPayload = new byte[] { 1, 0, (byte) (paintRois ? 1 : 0), 0, 0, 0 };
		}
	}
}
