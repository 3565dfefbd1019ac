/*
 * Base for single-request board commands: each subclass fixes the command code, payload and
 * timeout in its constructor. The executor sends the payload and passes the reply to
 * ProcessResponse, which maps byte 1 to a result and logs it. Finished then hands that result to
 * the callback.
 */
using System;
using Common;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public abstract class AbstractCommandProvider : IHardwareCommandProvider
	{
		#region IHardwareCommandProvider (used by executor to send command and process response)

		public Action<CommandResults> ResultsCallback { get; set; }

		public string DeviceID { get; set; }

		private HardwareCommands mCommand;
		protected byte[] mPayload;
		private bool mLogSuccessResponse;

		/// <summary>
		/// Used by derived commands to set the retry timeout beyond the default
		/// 2 seconds.
		/// </summary>
		public int TimeoutMillisecs { get; set; }

		public HardwareResponseCodes Response { get; private set; }

		/// <summary>
		/// Starts as Timeout, so Finished called without any processed reply, as on the executor's
		/// retry-failure path, reports Timeout.
		/// </summary>
		protected CommandResults mResult = CommandResults.Timeout;

		protected AbstractCommandProvider(HardwareCommands command,
										  Action<CommandResults> callback,
										  bool logSuccessResponse = true,
										  int timeoutMillisecs = 2000)
		{
			ResultsCallback = callback;
			mCommand = command;
			mLogSuccessResponse = logSuccessResponse;
			TimeoutMillisecs = timeoutMillisecs;
		}

		public HardwareCommands GetHardwareCommand()
		{
			return mCommand;
		}

		public byte[] GetCommandPayload()
		{
			return mPayload;
		}

		public void Finished()
		{
			ResultsCallback?.Invoke(mResult);
		}

		/// <summary>
		/// Byte 1 holds the response code and byte 0 is not read. Returns true for every payload,
		/// even short or error replies, so the executor ends the command on the first reply.
		/// </summary>
		public bool ProcessResponse(byte[] responsePayload)
		{
			if (responsePayload.Length < 2)
			{
				mResult = CommandResults.Error;
				Log.Write(Log.Type.Error, $"{mCommand} {DeviceID}: insufficient length {responsePayload.Length}");
			}
			else
			{
				Response = (HardwareResponseCodes)responsePayload[1];
				if (Response == HardwareResponseCodes.Success)
				{
					mResult = CommandResults.Success;

					// Allow option to skip logging on fill as it creates a lot of noise
					if (mLogSuccessResponse)
					{
						Log.Write($"{mCommand} {DeviceID}: {Response}");
					}
				}
				else
				{
					mResult = CommandResults.Error;
					Log.Write(Log.Type.Error, $"{mCommand} {DeviceID}: {Response}");
				}
			}
			return true;
		}
		#endregion
	}
}
