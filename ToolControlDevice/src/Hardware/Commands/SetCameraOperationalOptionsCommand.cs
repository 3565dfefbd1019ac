/*
 * Sets camera options: byte 0 turns zoom ID on (0x01) or off (0x00), and byte 1 is always zero.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class SetCameraOperationalOptionsCommand : AbstractCommandProvider
	{
		public SetCameraOperationalOptionsCommand(bool enableZoomID, Action<CommandResults> callback) :
			base(HardwareCommands.SetOperationalOptions, callback)
		{
			mPayload = new byte[2] { (byte)(enableZoomID ? 0x01 : 0x00), 0x00 };
		}
	}
}
