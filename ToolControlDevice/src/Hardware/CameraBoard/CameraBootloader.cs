/*
 * Drives a camera board's firmware boot sequence on top of BootLoaderFlashProgram, adding
 * connection handling and timeouts. Start moves an idle loader into the initial boot-status query,
 * either sending the status command at once or first waiting up to ten seconds for the hardware
 * interface to connect. ChangeDeviceBootMode sends the boot-execute command and arms the same
 * timer while the board restarts and reconnects. A reconnect during the final status query ends
 * the run with success, and the timer expiring ends it with a state-dependent failure code.
 * OnBootProcessFinished stops the timer and reports the result to the callback passed to Start.
 */
#region Using directives

using System;
using ToolControlDevice.Hardware.Boot;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

#endregion

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class CameraBootloader : BootLoaderFlashProgram
    {
        #region Constants

        /// <summary>
        /// These three values are handed to the base constructor as the attempt count and the
        /// per-command and erase retry timeouts.
        /// </summary>
        private const int COMMAND_RETRY_ATTEMPTS = 1;
        private const int INITIAL_CONNECTION_TIMEOUT_SECONDS = 10;
        private const int REBOOT_CONNECTION_TIMEOUT_SECONDS = 10;
        /// <summary>
        /// The master slot gets a longer reconnect wait after a boot-execute than the other slots.
        /// </summary>
        private const int REBOOT_MASTER_SLOT_CONNECTION_TIMEOUT_SECONDS = 30;
        private const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 3000;
        private const int ERASE_RETRY_TIMEOUT_MILLISECONDS = 12000;
        #endregion

        #region Private data

        /// <summary>
        /// A single timer is shared by the initial connect wait and the post-boot reconnect wait;
        /// only one is armed at a time.
        /// </summary>
        private TimerWithStatusUpdate mTimeoutTimer;
        #endregion

        #region Properties
        /// <summary>
        /// Casts the base's stored interface back to the camera type so the slot and connection
        /// members can be used.
        /// </summary>
        private HardwareInterface HardwareInterface => (HardwareInterface)mHardwareInterface;
        #endregion

        #region Constructor

        /// <summary>
        /// The slot name becomes the identifier used in log lines, and the firmware path is
        /// resolved from the camera firmware file type.
        /// </summary>
        public CameraBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions) 
            : base(hardwareInterface.CameraSlot.ToString(), 
                   hardwareInterface, 
                   firmwareVersions.CameraVersion, 
                   firmwareVersions.CameraChecksum, 
                   new FileTypesLocator(new ToolControlSystem.Wcf.WcfFileTransferRequest() { Type = FileTypes.CameraFirmware }, null, false).FullPath, 
                   COMMAND_RETRY_TIMEOUT_MILLISECONDS, 
                   ERASE_RETRY_TIMEOUT_MILLISECONDS, 
                   COMMAND_RETRY_ATTEMPTS)
        {
            mTimeoutTimer = new TimerWithStatusUpdate();
        }
        #endregion

        #region Public methods

        protected override void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
        {
            if (isConnected)
            {
                // Connection events outside the two status-query states are ignored apart from
                // reconnecting on loss.
                if (mCurrentState == Bootloader.BootLoaderStates.InitialBootStatusQuery || mCurrentState == Bootloader.BootLoaderStates.FinalBootStatusQuery)
                {
                    mTimeoutTimer.StopTimer();
                    // A reconnect after the final boot-execute is taken as proof the new firmware
                    // runs, so the run ends successfully here.
                    if (mCurrentState == Bootloader.BootLoaderStates.FinalBootStatusQuery)
                    {
                        Finished(ConditionCodes.Success);
                    }
                }
            }
            else
            {
                // On any disconnect a new connection attempt is started at once.
                HardwareInterface.StartConnecting();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Null check plus reset makes a second Dispose harmless.
            if (mTimeoutTimer != null)
            {
                mTimeoutTimer.StopTimer();
                mTimeoutTimer.Dispose();
                mTimeoutTimer = null;
            }
        }

        public override void Start(Action<ConditionInfo> callback)
        {
            // A second Start while a run is active throws rather than replacing the callback.
            if (mCurrentState == Bootloader.BootLoaderStates.Idle)
            {
                mResultsCallback = callback;
                mCurrentState = Bootloader.BootLoaderStates.InitialBootStatusQuery;
                
                // With a live link the status query goes out immediately; otherwise it waits for
                // the connect event.
                if (HardwareInterface.Connected)
                {
                    SendBootStatusCommand();
                }
                else
                {
                    mTimeoutTimer.StartTimer(INITIAL_CONNECTION_TIMEOUT_SECONDS, GUIStrings.Connecting, SendStatusMessage, OnConnectionTimeout);
                    HardwareInterface.StartConnecting();
                }
            }
            else
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Chooses the failure code by state: still in the initial query means the board never
        /// connected at all, any later state means it failed to return after booting.
        /// </summary>
        private void OnConnectionTimeout()
        {
            SendStatusMessage(GUIStrings.Connecting + " - " + GUIStrings.Timeout);
            if (mCurrentState == Bootloader.BootLoaderStates.InitialBootStatusQuery)
            {
                Finished(ConditionCodes.InitialConnectionTimeout);
            }
            else
            {
                Finished(ConditionCodes.InvalidFinalBootStatus);
            }
        }

        protected override void ChangeDeviceBootMode()
        {
            Common.Log.Write(mIdentifier + ": Booting device");
            SendBootExecuteCommand();
            string message;
            if (mCurrentState == Bootloader.BootLoaderStates.InitialBootStatusQuery)
            {
                message = GUIStrings.ResettingDevice + " - " + GUIStrings.WaitingForBoot;
            }
            else
            {
                message = GUIStrings.ProgramValidated + " - " + GUIStrings.WaitingForBoot;
            }
            // Example: in the Master slot the status text counts down 30 seconds, in any other
            // slot 10, before OnConnectionTimeout fires.
            mTimeoutTimer.StartTimer(HardwareInterface.CameraSlot == CameraHardwareSlots.Master ? REBOOT_MASTER_SLOT_CONNECTION_TIMEOUT_SECONDS : REBOOT_CONNECTION_TIMEOUT_SECONDS, message, SendStatusMessage, OnConnectionTimeout);
        }

        protected override void OnBootProcessFinished(ConditionCodes result)
        {
            // Clears the retry monitor's state so it starts fresh on the next run.
            mRetryMonitor.CommandWasSuccessful();

            mTimeoutTimer.StopTimer();
            mResultsCallback?.Invoke(new ConditionInfo(result, ConditionLocations.Camera, null));
        }

        #endregion
    }
}
