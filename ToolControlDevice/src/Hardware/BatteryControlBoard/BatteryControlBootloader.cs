using System;
using System.Threading;
using System.Threading.Tasks;
using Common;
using ToolControlDevice.Hardware.Boot;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;


namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    public class BatteryControlBootloader : BootLoaderFlashProgram, IDisposable
    {
        private const int COMMAND_RETRY_ATTEMPTS = 1;
        private const int COMMAND_RETRY_TIMEOUT_MILLISECONDS = 2000;
        private const int DELAY_AFTER_BOOT_BEFORE_STATUS_QUERY_MILLISECONDS = 2000;
        // The first build of the bootloader reported a checksum of 0xF680.
        // To facilitate updates, the BC applications will be able to detect
        // the legacy bootloader and update skips the verification sequence
        private const UInt16 BOOTLOADER_LEGACY_LOCKED_CHECKSUM = 0xF680;

        public BatteryControlBootloader(HardwareInterface hardwareInterface, FirmwareVersions firmwareVersions) : 
            base(
                "BatteryControlBootloader",
                hardwareInterface,
                firmwareVersions.BatteryControlVersion,
                firmwareVersions.BatteryControlChecksum,
                new FileTypesLocator(new WcfFileTransferRequest() { Type = FileTypes.BatteryFirmware }).FullPath,
                COMMAND_RETRY_TIMEOUT_MILLISECONDS,
                DELAY_AFTER_BOOT_BEFORE_STATUS_QUERY_MILLISECONDS,
                COMMAND_RETRY_ATTEMPTS)
        {
        }

        public override void Start(Action<ConditionInfo> callback)
        {
            mResultsCallback = callback;

            // Only one boot sequence can run at a time. Calling this again before the board
            // returns to Idle throws.
            if (mCurrentState == Boot.Bootloader.BootLoaderStates.Idle)
            {
                SendStatusMessage(ToolControlSystem.LocalizedText.GUIStrings.Connecting);
                mCurrentState = Boot.Bootloader.BootLoaderStates.InitialBootStatusQuery;
                SendBootStatusCommand();
            }
            else
            {
                throw new InvalidOperationException("Started boot device when already in progress");
            }
        }

        /// <summary>
        /// Called automatically once the flash file has been loaded (if we can verify and need it) 
        /// or once the bootloader is known to be up to date
        /// </summary>
        protected override void ChangeDeviceBootMode()
        {
            string connectingString;

            // The wording shows whether the reboot comes straight after the first status check or
            // after programming has been verified.
            if (mCurrentState == Boot.Bootloader.BootLoaderStates.InitialBootStatusQuery)
                connectingString = ToolControlSystem.LocalizedText.GUIStrings.ResettingDevice + " - " + ToolControlSystem.LocalizedText.GUIStrings.WaitingForBoot;
            else
                connectingString = ToolControlSystem.LocalizedText.GUIStrings.ProgramValidated + " - " + ToolControlSystem.LocalizedText.GUIStrings.WaitingForBoot;

            SendStatusMessage(connectingString);
            // Runs on a worker thread so the caller is not blocked for the 2000 ms wait between
            // the execute command and the next status query.
            Task.Run(() =>
            {
                Common.Log.Write("Booting battery control board");
                
                SendBootExecuteCommand();

                Thread.Sleep(DELAY_AFTER_BOOT_BEFORE_STATUS_QUERY_MILLISECONDS); // give it plenty of time to restart before sending another command

                SendBootStatusCommand();
            });
        }
        protected override void OnBootProcessFinished(ConditionCodes result)
        {
            // Resets the retry monitor before reporting, so a later run starts with a clean retry
            // count.
            mRetryMonitor.CommandWasSuccessful();
            mResultsCallback?.Invoke(new ConditionInfo(result, ConditionLocations.BatteryControl));

        }
        protected override bool BootStatusIsValid(BootStatusResponse reportedBootStatus)
        {
            var isValid = false;

            // handle the not-so-common case that we're working on a legacy Battery Control device with
            // an indestructible and non-updatable bootloader
            if(reportedBootStatus.StoredChecksum == BOOTLOADER_LEGACY_LOCKED_CHECKSUM)
            {
                Log.Write("Legacy Battery Control Bootloader detected.  Skipping checksum verification.");
                isValid = (reportedBootStatus.Version == mExpectedVersion);
            }
            else
            {
                // otherwise validate per normal processing
                isValid = base.BootStatusIsValid(reportedBootStatus);
            }

            return isValid;
        }
    }
}
