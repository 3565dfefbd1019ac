/*
 * Sends one command at a time to the board and routes everything the board sends back.
 * SendCommandToDevice stores the provider as active and hands the send to the retry monitor. A
 * ResponseCmd message goes to the active provider, which settles the retry monitor and completes;
 * a retry failure completes it with whatever result it holds. Every other message type is
 * unsolicited and is either passed to a status provider that a subclass assigns to the protected
 * fields, or only logged, and providers left null are skipped.
 */
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlDevice.Hardware.LockStatus;
using ToolControlHardware.Communication.Commands;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
	/// <summary>
	/// Only one command is tracked at a time. Each ResponseCmd message is treated as the reply to the
	/// most recently sent command.
	/// </summary>
	public abstract class AbstractHardwareCommandExecutor : IHardwareCommandExecuter
	{
		private string mDeviceId;
		protected IHardwareInterface mHardwareInterface;
		/// <summary>
		/// The command awaiting a reply, or null when idle; a ResponseCmd arriving while this is
		/// null is logged and dropped.
		/// </summary>
		private IHardwareCommandProvider mActiveCommandProvider;
		private CommunicationRetryer mRetryMonitor;

		protected DrawerStateChangeEventProvider mDrawerStateChangeEventProvider;
		protected LockStatusProvider mLockStatusProvider;
		protected LockBoardHealthInfo mHealthTracker;
		protected BatteryStatusProvider mBatteryStatusProvider;
		protected DoorStatusProvider mDoorStatusProvider;

		protected AbstractHardwareCommandExecutor(IHardwareInterface hwInterface, string deviceId, int commandRetryAttempts)
		{
			mDeviceId = deviceId;
			mHardwareInterface = hwInterface;
			mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChangedEvent;
			mHardwareInterface.MessageReceived += OnHardwareInterfaceMessageReceivedEvent;
			mRetryMonitor = new CommunicationRetryer(commandRetryAttempts, deviceId);
		}

		/// <summary>
		/// Handlers are removed before the interface is disposed and each field is nulled, so a
		/// repeated call skips both blocks.
		/// </summary>
		public void Dispose()
		{
			if (mHardwareInterface != null)
			{
				mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChangedEvent;
				mHardwareInterface.MessageReceived -= OnHardwareInterfaceMessageReceivedEvent;
				mHardwareInterface.Dispose();
				mHardwareInterface = null;
			}

			mActiveCommandProvider = null;

			if (mRetryMonitor != null)
			{
				mRetryMonitor.Dispose();
				mRetryMonitor = null;
			}
		}

		#region Methods invoked upon derived class request
		/// <summary>
		/// Replaces any active provider and stamps it with this device's id, which its log lines
		/// use.
		/// </summary>
		public void SendCommandToDevice(IHardwareCommandProvider provider)
		{
			mActiveCommandProvider = provider;
			mActiveCommandProvider.DeviceID = mDeviceId;
			SendCommandToDevice(provider.GetHardwareCommand(),
							 provider.GetCommandPayload(),
							 provider.TimeoutMillisecs);
		}

		private void SendCommandToDevice(HardwareCommands command, byte[] payload, int timeoutMillisecs)
		{
			// Passed as a lambda so the retry monitor can call the send itself, with
			// OnRetryMonitorFailed as its failure path.
			mRetryMonitor.SendCommandWithRetry(
				() => mHardwareInterface.CommandSend(command, payload),
				OnRetryMonitorFailed,
				timeoutMillisecs);
		}

		/// <summary>
		/// Called by the retry monitor through the callback given above; for
		/// AbstractCommandProvider the result finished with is Timeout, since a processed reply
		/// would already have completed the command.
		/// </summary>
		private void OnRetryMonitorFailed()
		{
			Log.Write(Log.Type.Error, "Retry monitor failed");
			CompleteCommandProvider();
		}

		/// <summary>
		/// The field is cleared before Finished runs, so a callback that sends a new command
		/// installs that provider without it being wiped afterwards.
		/// </summary>
		private void CompleteCommandProvider()
		{
			var commandProvider = mActiveCommandProvider;
			mActiveCommandProvider = null;
			commandProvider?.Finished();
		}
		#endregion

		#region respond to hardware interface events

		private void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
		{
			switch (command)
			{
				case HardwareCommands.ResponseCmd:
					ProcessResponse(payload);
					break;

				case HardwareCommands.ReportErrorState:
					// Byte 0 holds the error kind; only SMBusCommError reads a second byte, the
					// bus error code.
					if (payload.Length == 0)
					{
						Log.Write(Log.Type.Error, $"{mDeviceId} - ReportErrorState payload insufficient length");
					}
					else
					{
						Log.Write($"Debug: received ReportErrorState value {(ReportErrorStateErrors)payload[0]}");
						switch ((ReportErrorStateErrors)payload[0])
						{
							case ReportErrorStateErrors.BoxClosedHotReboot:
							case ReportErrorStateErrors.DoorJiggleEnabled:
								break;

							case ReportErrorStateErrors.SpontaneousLock:
								mLockStatusProvider?.ProcessSpontaneousLock();
								break;

							case ReportErrorStateErrors.SpontaneousUnlock:
								mLockStatusProvider?.ProcessSpontaneousUnlock();
								break;

							case ReportErrorStateErrors.IndicatorLEDOutOfRange:
								break;

							case ReportErrorStateErrors.SMBusCommError:
								if (payload.Length < 2)
								{
									Log.Write(Log.Type.Error, $"{ReportErrorStateErrors.SMBusCommError} ReportErrorState payload with no 2nd byte received");
								}
								else
								{
									Log.Write(Log.Type.Warning, $"{ReportErrorStateErrors.SMBusCommError} reported for {(SMBusCommErrorCodes)payload[1]}");
								}

								break;

							default:
								Log.Write(Log.Type.Warning, $"{mDeviceId} - Unhandled ReportErrorState reported {System.BitConverter.ToString(payload)}");
								break;
						}
					}
					break;

				// BoxStatus, LockBoardHealth, BatteryControlStatusResponse and DoorStatus payloads
				// are passed on unparsed, each to a provider field that a subclass sets and that
				// may be null.
				case HardwareCommands.BoxStatus:
					mDrawerStateChangeEventProvider?.ProcessBoxStatusCommand(payload);
					break;
				case HardwareCommands.LockBoardHealth:
					mHealthTracker?.ExtractFromHealthPayload(payload);
					break;

				case HardwareCommands.CameraHealth:
					// Layout is drawer number, open health code, open speed as two bytes low
					// first, close health code, then close speed the same way; e.g. speed bytes
					// 0x10, 0x01 give 0x0110 = 272. Payloads of any other length are ignored.
					if (payload.Length == 7)
					{
						var index = 0;
						var drawerNumber = payload[index++];
						var openHealthCode = (CameraHealthCodes)payload[index++];
						var openDrawerSpeed = payload[index++] | (payload[index++] << 8);    //inches per second
						var closeHealthCode = (CameraHealthCodes)payload[index++];
						var closeDrawerSpeed = payload[index++] | (payload[index++] << 8);    //inches per second

						Log.Write($"Peak drawer open speed {openDrawerSpeed} in/sec.  Peak drawer close speed {closeDrawerSpeed} in/sec.");
					}
					break;

				case HardwareCommands.BadDrawerScanFault:
					var scanIndex = 0;
					// Drawer numbers arrive zero-based and are logged one-based; the two line
					// values are 16-bit, low byte first.
					var scannedDrawerNumber = payload[scanIndex++] + 1;
					var masterLine = payload[scanIndex++] | (payload[scanIndex++] << 8);
					var cabooseLine = payload[scanIndex++] | (payload[scanIndex++] << 8);

					Log.Write($"Bad drawer scan reported for drawer {scannedDrawerNumber}.  Master line {masterLine}.  Caboose line {cabooseLine}");
					break;

				case HardwareCommands.BatteryControlStatusResponse:
					mBatteryStatusProvider?.ProcessBatteryControlStatusResponse(payload);
					break;

				case HardwareCommands.FrontButtonPress:
					Log.Write("debug - front button press");
					break;

				case HardwareCommands.DoorStatus:
					mDoorStatusProvider?.ProcessDoorStatus(payload);
					break;

				case HardwareCommands.BootLoaderExecute:
				case HardwareCommands.GetBootStatus:
				case HardwareCommands.FlashErase:
				case HardwareCommands.FlashProgram:
					//These messages are valid in the protocol, but the app dispatches these responses to the
					//BootLoader directly.  If we receive these, we should warn that there is a problem here.
					Log.Write(Log.Type.Warning, $"{mDeviceId} received unexpected BOOT message {command} {payload.ToHexString()}");
					break;

				default:
					Log.Write(Log.Type.Error, $"{mDeviceId} received unexpected message {command} {payload.ToHexString()}");
					break;
			}
		}

		/// <summary>
		/// AbstractCommandProvider returns true for every reply, error codes included, so with
		/// those providers any response settles the retry monitor and completes the command.
		/// </summary>
		private void ProcessResponse(byte[] payload)
		{
			if (mActiveCommandProvider != null)
			{
				var commandComplete = mActiveCommandProvider.ProcessResponse(payload);
				if (commandComplete)
				{
					mRetryMonitor.CommandWasSuccessful();
					CompleteCommandProvider();
				}
			}
			else
			{
				Log.Write(Log.Type.Warning, "Unexpected response received: " + payload.ToHexString());
			}
		}

		private void OnHardwareInterfaceConnectionChangedEvent(object sender, bool isConnected)
		{
			Log.Write($"{mDeviceId} Connection status is {isConnected}");
		}

		#endregion

	}
}
