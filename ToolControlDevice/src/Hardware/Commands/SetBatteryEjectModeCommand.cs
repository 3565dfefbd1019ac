/*
 * Builds a BatteryEjectMode request whose single payload byte is 1 for eject mode and 0 otherwise;
 * mCommandedState holds the same value.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class SetBatteryEjectModeCommand : AbstractCommandProvider
	{
		private int mCommandedState;

		public SetBatteryEjectModeCommand(bool isEjectMode, Action<CommandResults> callback) :
			base(HardwareCommands.BatteryEjectMode, callback, true, HardwareTimeouts.SHORT) // short timeout by default
		{
			mCommandedState = isEjectMode ? 1 : 0;
			mPayload = new byte[] { (byte) mCommandedState };
		}
	}
}
