/*
 * Runs the lock board's boot process through the BootLoaderFlashProgram base and adds connection
 * handling. Start sends a boot status query at once if connected; otherwise it waits on a
 * connection timer. Each connect event reloads the attempt count and, while a boot status query is
 * pending, stops the timer and sends the query, while each disconnect restarts connecting.
 * Switching the device into boot mode arms the same timer, and when its attempts run out the
 * process finishes with an error.
 */
using System;
using ToolControlDevice.Hardware.Boot;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockBoard
{
	public class LockBoardBootloader : BootLoaderFlashProgram
	{
		private HardwareInterface HardwareInterface => (HardwareInterface)mHardwareInterface;

		private const bool BYPASS_BOOTLOADER_FOR_ATTACHED_EMULATOR = false;

		private const int COMMAND_RETRY_ATTEMPTS = 1;
		private const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 8000;

		private const int CONNECTION_TIMEOUT_SECONDS = 8;
		private const int CONNECTION_ATTEMPTS_RELOAD_VALUE = 6;
		/// <summary>
		/// Counts down by one per 8-second timer expiry; from the reload value of 6 this allows up
		/// to 48 seconds without a connection.
		/// </summary>
		private int mRemainingConnectionTimeouts = 6;

		private TimerWithStatusUpdate mTimeoutTimer;

		/// <summary>
		/// One retry attempt and 8000 ms are passed to the base, and the file path comes from a
		/// file-type locator.
		/// </summary>
		public LockBoardBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions) :
				base("LockBoardBootloader",
					hardwareInterface,
					firmwareVersions.LockBoardVersion,
					firmwareVersions.LockBoardChecksum,
					new FileTypesLocator(new WcfFileTransferRequest { Type = (FileTypes)52 }).FullPath,
					COMMAND_RETRY_TIMEOUT_MILLISECONDS,
					COMMAND_RETRY_TIMEOUT_MILLISECONDS,
					commandRetryAttempts: COMMAND_RETRY_ATTEMPTS)
		{
			mTimeoutTimer = new TimerWithStatusUpdate();
		}

		protected override void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
		{
			if (isConnected)
			{
				mRemainingConnectionTimeouts = CONNECTION_ATTEMPTS_RELOAD_VALUE;

				if ((mCurrentState == BootLoaderStates.InitialBootStatusQuery) ||
					(mCurrentState == BootLoaderStates.FinalBootStatusQuery))
				{
					mTimeoutTimer.StopTimer();
					SendBootStatusCommand();
				}
			}
			else
			{
				// We'll let it timeout, then try connecting again.
				HardwareInterface.StartConnecting();
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			if (mTimeoutTimer != null)
			{
				mTimeoutTimer.StopTimer();
				mTimeoutTimer.Dispose();
				mTimeoutTimer = null;
			}
		}

		/// <summary>
		/// Only allowed from Idle; a second Start while a boot is active throws.
		/// </summary>
		public override void Start(Action<ConditionInfo> callback)
		{
			if (mCurrentState == BootLoaderStates.Idle)
			{
				mResultsCallback = callback;
				mCurrentState = BootLoaderStates.InitialBootStatusQuery;
				mRemainingConnectionTimeouts = CONNECTION_ATTEMPTS_RELOAD_VALUE;
				if (HardwareInterface.Connected)
				{
					SendBootStatusCommand();
				}
				else
				{
					mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GUIStrings.Connecting, SendStatusMessage, OnConnectionTimeout);
				}
			}
			else
			{
				throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
			}
		}

		/// <summary>
		/// Restarts the timer while attempts remain. The sixth expiry in a row finishes with
		/// DeviceIsInErrorState if the initial status query never got a connection, or with
		/// ResponseTimeout in later states.
		/// </summary>
		private void OnConnectionTimeout()
		{
			mRemainingConnectionTimeouts--;
			if (mRemainingConnectionTimeouts > 0)
			{
				mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GetConnectionAttemptMessage(), SendStatusMessage, OnConnectionTimeout);
			}
			else
			{
				SendStatusMessage(GUIStrings.Connecting + " - " + GUIStrings.Timeout);
				if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
				{
					Finished(ConditionCodes.DeviceIsInErrorState);
				}
				else
				{
					Finished(ConditionCodes.ResponseTimeout);
				}
			}
		}

		protected override void ChangeDeviceBootMode()
		{
			Log.Write(mIdentifier + ": Booting device");
			SendBootExecuteCommand();
			mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, GetConnectionAttemptMessage(), SendStatusMessage, OnConnectionTimeout);
		}

		/// <summary>
		/// The bracketed figure is half the remaining attempts, rounded down: 6 shows 3, 5 shows 2,
		/// and 1 shows 0.
		/// </summary>
		private string GetConnectionAttemptMessage()
		{
			if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
			{
				return $"{GUIStrings.ResettingDevice} - {GUIStrings.WaitingForBoot} [{mRemainingConnectionTimeouts / 2}]";
			}
			else
			{
				return $"{GUIStrings.ProgramValidated} - {GUIStrings.WaitingForBoot} [{mRemainingConnectionTimeouts / 2}]";
			}
		}

		/// <summary>
		/// Settles the retry monitor and stops the connection timer before reporting, with the
		/// result tagged by the bootloader location.
		/// </summary>
		protected override void OnBootProcessFinished(ConditionCodes result)
		{
			mRetryMonitor.CommandWasSuccessful();
			mTimeoutTimer.StopTimer();

			mResultsCallback?.Invoke(new ConditionInfo(result, ConditionLocations.LockBootloader, null));
		}

		protected override void ProcessBootStatus(BootStatusResponse reportedBootStatus)
		{
			base.ProcessBootStatus(reportedBootStatus);
		}
	}
}
