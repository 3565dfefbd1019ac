/*
 * Runs hardware commands one at a time, sending the next only after the previous one reports
 * Success through its ResultsCallback. The first non-success result stops the chain and is
 * reported as a condition for this queue's location. An empty queue reports Success.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
	public class HardwareCommandQueue
	{
		public Queue<IHardwareCommandProvider> Commands { get; }

		private ConditionLocations mLocation;
		private IHardwareCommandExecuter mHardware;
		private Action<ConditionInfo> mCallback;

		public HardwareCommandQueue(IHardwareCommandExecuter hardware, ConditionLocations location, List<IHardwareCommandProvider> commands = null)
		{
			mHardware = hardware;
			mLocation = location;
			// A null list gives an empty queue, which completes straight away with
			// ConditionCodes.Success.
			Commands = new Queue<IHardwareCommandProvider>(commands ?? new List<IHardwareCommandProvider>());
		}


		public void Start(Action<ConditionInfo> callback = null)
		{
			mCallback = callback;
			// Feeding in Success starts the chain as if an earlier command had just succeeded.
			OnHardwareResponse(CommandResults.Success);
		}


		private void OnHardwareResponse(CommandResults result)
		{
			// Once a command fails, the commands behind it stay queued and are never sent.
			if (result != CommandResults.Success)
			{
				mCallback?.Invoke(new ConditionInfo((result == CommandResults.Timeout) ? ConditionCodes.HardwareCommandTimeout : ConditionCodes.HardwareCommandFailed, mLocation, result.ToString()));
			}
			else if (Commands.Count > 0)
			{
				var c = Commands.Dequeue();
				// Pointing the command's callback here lets its completion drive the next step. A
				// data callback that never invokes it leaves the queue stalled.
				c.ResultsCallback = OnHardwareResponse;
				mHardware.SendCommandToDevice(c);
			}
			else
			{
				mCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, mLocation, null));
			}
		}
	}
}
