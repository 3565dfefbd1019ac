/*
 * Base state machine that brings a device to a verified application image. Start queries the boot
 * status, and ProcessBootStatus uses the reply to decide whether to switch boot mode, start
 * reprogramming or finish. Derived classes supply the device-specific steps through the abstract
 * methods. Every outcome passes through Finished, which returns the state to Idle. Commands go out
 * through SendCommandToDevice, whose retry monitor ends the run as ResponseTimeout when it fails.
 */
using System;
using Common;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Boot
{
    public abstract class Bootloader : IHardwareInitializer, IDisposable
    {
        public event Action<string> StatusUpdated;

        public const byte BOOT_EXECUTE_CONFIRM_BYTE = 0xA3;

        /// <summary>
        /// Attempts available to ProgramAttemptStart. The counter is set from this only in the
        /// constructor, so Start and Finished do not refill it.
        /// </summary>
        private const int ALLOWED_PROGRAMMING_ATTEMPTS = 2;

        protected Action<ConditionInfo> mResultsCallback;

        protected string mIdentifier;
        protected ushort mExpectedVersion;
        protected ushort mExpectedChecksum;

        protected BootLoaderStates mCurrentState;
        protected int mRemainingProgramAttempts;

        protected readonly int mStandardTimeoutMillisecs;

        protected IHardwareInterface mHardwareInterface;
        protected CommunicationRetryer mRetryMonitor;

        /// <summary>
        /// Last command sent, so a reply can be checked against it; it stays Reserved until the
        /// first send.
        /// </summary>
        protected HardwareCommands mPreviousCommand = HardwareCommands.Reserved;

        protected Bootloader(string identity, IHardwareInterface hwInterface, UInt16 version, UInt16 checksum,
            int standardTimeoutMillisecs, int commandRetryAttempts)
        {
            mIdentifier = identity;

            mHardwareInterface = hwInterface;
            mHardwareInterface.MessageReceived += OnHardwareResponse;
            mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChanged;

            mRetryMonitor = new CommunicationRetryer(commandRetryAttempts, identity);

            mExpectedVersion = version;
            mExpectedChecksum = checksum;
            mCurrentState = BootLoaderStates.Idle;
            mRemainingProgramAttempts = ALLOWED_PROGRAMMING_ATTEMPTS;
            mStandardTimeoutMillisecs = standardTimeoutMillisecs;
        }

        #region IHardwareInitializer implementation methods

        public virtual void Dispose()
        {
            if (mHardwareInterface != null)
            {
                mHardwareInterface.MessageReceived -= OnHardwareResponse;
                mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChanged;
                mHardwareInterface = null;
            }

            if(mRetryMonitor != null)
            {
                mRetryMonitor.Dispose();
                mRetryMonitor = null;
            }
        }

        public virtual void Start(Action<ConditionInfo> callback)
        {
            // Only one run at a time is allowed: calling Start again before Finished has returned
            // the state to Idle throws.
            if (mCurrentState == BootLoaderStates.Idle)
            {
                mResultsCallback = callback;
                mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                SendBootStatusCommand();
            }
            else
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }
        }

        #endregion

        public void CancelBootProcess()
        {
            // Goes through Finished like any other failure, so the state is logged and reset to
            // Idle.
            Finished(ConditionCodes.ProcessCancelled);
        }

        protected enum BootLoaderStates : int
        {
            Idle = 0,
            InitialBootStatusQuery,
            Erasing,
            Programming,
            ProgrammingFinalize,
            FinalBootStatusQuery,
            ManualCommands
        }

        #region Virtual methods

        protected virtual string LogCurrentState()
        {
            return $"Current State = {mCurrentState} remaining attempts {mRemainingProgramAttempts}";
        }

        protected void SendStatusMessage(string message)
        {
            if (StatusUpdated != null)
            {
                StatusUpdated(message);
            }
        }

        protected void SendCommandToDevice(HardwareCommands command, byte[] payload, int timeoutMillisecs)
        {
            mPreviousCommand = command;
            // The command is recorded first for reply matching. A zero or negative timeout sends
            // once without the retry monitor, as SendBootExecuteCommand does with 0. Otherwise the
            // monitor gets the send action, OnRetryMonitorFailed and the timeout.
            if (timeoutMillisecs <= 0)
            {
                mHardwareInterface.CommandSend(command, payload);
            }
            else
            {
                mRetryMonitor.SendCommandWithRetry(
                    () => mHardwareInterface.CommandSend(command, payload),
                    OnRetryMonitorFailed, timeoutMillisecs);
            }
        }

        private void OnRetryMonitorFailed()
        {
            Finished(ConditionCodes.ResponseTimeout);
        }

        protected virtual void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
        {
        }

        protected virtual void Finished(ConditionCodes results)
        {
            // Success is not logged here; every other code logs the identifier, the result and the
            // LogCurrentState text.
            if (results != ConditionCodes.Success)
            {
                Log.Write($"{mIdentifier}: Result {results} {LogCurrentState()}");
            }

            // Idle is set before the derived handler runs, so that handler can call Start again
            // without hitting the already-active check.
            mCurrentState = BootLoaderStates.Idle;
            OnBootProcessFinished(results);
        }

        protected virtual bool BootStatusIsValid(BootStatusResponse reportedBootStatus)
        {
            // The non-short-circuit & evaluates all three comparisons. The version must match, and
            // both the device-calculated and the stored checksum must equal the expected checksum.
            return ((reportedBootStatus.Version == mExpectedVersion) &
                (reportedBootStatus.CalculatedChecksum == mExpectedChecksum) &
                (reportedBootStatus.StoredChecksum == mExpectedChecksum));
        }

        #endregion

        #region Common Bootloader operations

        protected virtual void ProcessBootStatus(BootStatusResponse reportedBootStatus)
        {
            Log.Write($"{mIdentifier}: {mCurrentState} {reportedBootStatus.LogInfo()}" );
            // Replies outside the two query states are only logged.
            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                // In application mode, a valid image moves the state to FinalBootStatusQuery
                // before the mode change, so the next status reply decides success; an invalid
                // image starts a programming attempt. Outside application mode the mode is changed
                // while the state stays InitialBootStatusQuery, so the next reply is evaluated
                // from the start again.
                if (reportedBootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.ApplicationMode)
                {
                    // Device is in application mode, check version & checksum to figure out next operation
                    if (BootStatusIsValid(reportedBootStatus))
                    {
                        mCurrentState = BootLoaderStates.FinalBootStatusQuery;
                        ChangeDeviceBootMode();
                    }
                    else
                    {
                        ProgramAttemptStart();
                    }
                }
                else
                {
                    // We're not in application mode, try moving us back to applciation mode
                    ChangeDeviceBootMode();
                }
            }
            else if (mCurrentState == BootLoaderStates.FinalBootStatusQuery)
            {
                if (BootStatusIsValid(reportedBootStatus))
                {
                    mCurrentState = BootLoaderStates.Idle;
                    Finished(ConditionCodes.Success);
                }
                else
                {
                    Log.Write(Log.Type.Error, $"{mIdentifier}: Invalid boot status");
                    Finished(ConditionCodes.InvalidFinalBootStatus);
                }
            }
        }

        protected void SendBootExecuteCommand()
        {
            SendCommandToDevice(HardwareCommands.BootLoaderExecute, new byte[] { BOOT_EXECUTE_CONFIRM_BYTE }, 0);
        }

        protected void SendBootStatusCommand()
        {
            SendCommandToDevice(HardwareCommands.GetBootStatus, new byte[0], mStandardTimeoutMillisecs);
        }

        #endregion

        /// <summary>
        /// Called by Finished, once the state is back to Idle, with the final condition code.
        /// </summary>
        protected abstract void OnBootProcessFinished(ConditionCodes result);

        /// <summary>
        /// Receives every message from the hardware interface, as subscribed in the constructor.
        /// </summary>
        protected abstract void OnHardwareResponse(HardwareCommands command, byte[] payload);

        /// <summary>
        /// The base calls it for a valid application image and when the device is not in
        /// application mode.
        /// </summary>
        protected abstract void ChangeDeviceBootMode();

        /// <summary>
        /// The base calls it when the device runs its application but the version or checksums do
        /// not match.
        /// </summary>
        protected abstract void ProgramAttemptStart();
    }
}
