/*
 * Handles door status for the board. DoorStatus messages routed here by the executor are answered,
 * decoded and raised through DoorStatusUpdated. Unlock and status requests go out as commands
 * through the executor, and their callbacks report only the command result, not the door state.
 */
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using Common;
using System;

namespace ToolControlDevice.Hardware.DoorStatus
{
	public class DoorStatusProvider : IDoorStatusProvider
	{
		private IHardwareCommandExecuter mCommandExecutor;
		private IHardwareInterface mHardwareInterface;

		public DoorStatusProvider(IHardwareInterface hardwareInterface, IHardwareCommandExecuter commandExecutor)
		{
			mHardwareInterface = hardwareInterface;
			mCommandExecutor = commandExecutor;
		}

		public event Action<DoorStatusData> DoorStatusUpdated;

		public void ProcessDoorStatus(byte[] payload)
		{
			// automatically repeat door status request after this one
			mHardwareInterface.CommandSend(
				HardwareCommands.ResponseCmd,
				new byte[] { 0x30, 0x00 });

			if (payload.Length != 2)
			{
				Log.Write(Log.Type.Error, $"Unexpected DoorStatus payload received: {payload.ToHexString()}");
				return;
			}

			var doorStatus = new DoorStatusData(payload);

			Log.Write(doorStatus.LogInfo());

			DoorStatusUpdated?.Invoke(doorStatus);
		}

		public void UnlockDoor(Action<CommandResults> callback)
		{
			mCommandExecutor.SendCommandToDevice(new UnlockDoorCommand(callback));
		}

		public void DoorStatusRequest(Action<CommandResults> callback)
		{
			mCommandExecutor.SendCommandToDevice(new DoorStatusRequestCommand(callback));
		}
	}
}
