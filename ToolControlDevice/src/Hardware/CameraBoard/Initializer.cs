/*
 * Drives one camera through setup: the bootloader runs first, then the camera must report
 * calibration data before a timeout. Health reports that arrive meanwhile are collected into
 * HealthInfo. Start subscribes to hardware messages and starts the bootloader, whose completion
 * either ends the run or starts the status timer. A calibration report or the timer's expiry ends
 * the run. Every ending goes through FinishProcess, which releases the bootloader and timer, calls
 * the callback at most once per Start, and unsubscribes from messages.
 */
using System;
using System.Linq;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class Initializer
    {
        private Action<ToolControlSystem.ConditionInfo, Initializer> mCallback;
        FirmwareVersions mFirmwareVersions;
        private CameraBootloader mBootloader;
        private TimerWithStatusUpdate mTimeoutTimer;
        /// <summary>
        /// FinishProcess sets this under mResultsLock and Start clears it, so each run reports at
        /// most one result even when several endings occur.
        /// </summary>
        private bool mResultsSent = false;
        private object mResultsLock = new object();
        /// <summary>
        /// Seconds to wait for the calibration report after a successful boot. Unless the
        /// constructor is given a value, it defaults to 20 for the master and 10 for other slots.
        /// </summary>
        private int mInitialTimeoutSeconds;

        public const int INITIAL_STATUS_AFTER_BOOT_TIMEOUT_MASTER_SECS = 20;
        public const int INITIAL_STATUS_AFTER_BOOT_TIMEOUT_OTHERS_SECS = 10;

        public CameraHealthInfo HealthInfo { get; private set; }
        public CameraCalibrationData CalibrationInfo { get; private set; }

        public event Action<string, CameraHardwareSlots> StatusUpdatedAlt;

        public Initializer(FirmwareVersions versionInfo, HardwareInterface hw, int? initialConnectionTimeoutSeconds = null)
        {
            mFirmwareVersions = versionInfo;
            HardwareInterface = hw;
            AssignedCameraSlot = hw.CameraSlot;
            if (initialConnectionTimeoutSeconds.HasValue)
            {
                mInitialTimeoutSeconds = initialConnectionTimeoutSeconds.Value;
            }
            else
            {
                if (AssignedCameraSlot == CameraHardwareSlots.Master)
                {
                    mInitialTimeoutSeconds = INITIAL_STATUS_AFTER_BOOT_TIMEOUT_MASTER_SECS;
                }
                else
                {
                    mInitialTimeoutSeconds = INITIAL_STATUS_AFTER_BOOT_TIMEOUT_OTHERS_SECS;
                }
            }
        }

        /// <summary>
        /// Dispose underlying and added resources
        /// </summary>
        public void Dispose()
        {
            // If a run is still open, its callback receives IllegalState; if a result was already
            // sent, this call does nothing. HardwareInterface is cleared only afterwards so that
            // FinishProcess can still unsubscribe from it.
            FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.IllegalState, ConditionLocations.CameraSetup, null));

            HardwareInterface = null;
        }

        public HardwareInterface HardwareInterface { get; private set; }
        public CameraHardwareSlots AssignedCameraSlot { private set; get; }

        /// <summary>
        /// Starts the camera initialization process.  Method returns immediately and <paramref name="callback"/> will be called when a result is generated
        /// </summary>
        /// <param name="callback">called on one outcome from the process</param>
        public void Start(Action<ToolControlSystem.ConditionInfo, Initializer> callback)
        {
            mResultsSent = false;
            mCallback = callback;

            try
            {
                // Subscribing before the bootloader starts means any health or calibration message
                // that arrives during boot is already handled.
                HardwareInterface.MessageReceived += OnHardwareMessageReceived;

                mBootloader = new CameraBootloader(HardwareInterface, mFirmwareVersions);
                mBootloader.StatusUpdated += OnBootloaderStatusUpdated;
                mBootloader.Start(OnBootloaderFinished);
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                // Failures while wiring up or starting the bootloader end the run with
                // IllegalState instead of propagating.
                FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.IllegalState, ConditionLocations.CameraSetup, null));
            }
        }

        private void OnBootloaderStatusUpdated(string status)
        {
            StatusUpdatedAlt?.Invoke(status, AssignedCameraSlot);
        }

        private void OnBootloaderFinished(ToolControlSystem.ConditionInfo result)
        {
            Common.Log.Write(AssignedCameraSlot.ToString() +": "+result.DevInfo());
            // A failed boot becomes the run's result unchanged. A successful one starts the status
            // timer instead, whose countdown text is forwarded on StatusUpdatedAlt with this slot.
            if (result.Condition != ConditionCodes.Success)
            {
                //bootloader failure
                FinishProcess(result);
            }

            else
            {
                mTimeoutTimer = new TimerWithStatusUpdate();
                mTimeoutTimer.StartTimer(mInitialTimeoutSeconds, "Waiting for status report", (s) => { StatusUpdatedAlt?.Invoke(s, AssignedCameraSlot); }, OnStatusTimeoutExpired);
            }
        }

        /// <summary>
        /// DAS must establish communication with each camera
        /// followed by a start_up message and a camera circuit test to check for
        /// correct camera circuit operation
        /// </summary>
        /// <param name="command"></param>
        /// <param name="payload"></param>
        private void OnHardwareMessageReceived(HardwareCommands command, byte[] payload)
        {
            // Each health message merges into one HealthInfo, created on the first message; it
            // neither stops the timer nor ends the run.
            if (command == HardwareCommands.CameraHealth)
            {
                if (HealthInfo == null)
                {
                    HealthInfo = new CameraHealthInfo();
                }
                HealthInfo.ExtractFromHealthPayload(payload);
                return;
            }

            if (command == HardwareCommands.ReportCalibrationData)
            {
                // The calibration report alone ends a run with Success, so HealthInfo may still be
                // null if no health message came first.
                CalibrationInfo = new CameraCalibrationData(payload, (int)AssignedCameraSlot);
                if (mTimeoutTimer != null)
                {
                    mTimeoutTimer.StopTimer();
                }
                FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.Success, ConditionLocations.CameraSetup, null));
                return;
            }
        }

        /// <summary>
        /// Runs its cleanup and the callback at most once per run. The callback is invoked while
        /// mResultsLock is held, and the message handler is removed only after the callback
        /// returns.
        /// </summary>
        private void FinishProcess(ToolControlSystem.ConditionInfo result)
        {
            lock (mResultsLock)
            {
                if (!mResultsSent)
                {
                    mResultsSent = true;
                    if (mBootloader != null)
                    {
                        //clear out the event in case we still get status updates
                        mBootloader.StatusUpdated -= OnBootloaderStatusUpdated;
                        mBootloader.Dispose();
                        mBootloader = null;
                    }
                    if (mTimeoutTimer != null)
                    {
                        mTimeoutTimer.Dispose();
                        mTimeoutTimer = null;
                    }

                    mCallback?.Invoke(result, this);

                    if (HardwareInterface != null)
                    {
                        HardwareInterface.MessageReceived -= OnHardwareMessageReceived;
                    }
                }
            }
        }

        private void OnStatusTimeoutExpired()
        {
            if ( mTimeoutTimer != null)
            {
                mTimeoutTimer.StopTimer();
            }

            // An Unconfigured slot that times out is reported with a different condition than an
            // assigned slot that times out.
            if (HardwareInterface.CameraSlot == CameraHardwareSlots.Unconfigured)
            {
                FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.CameraUnassignedCombinationNotDetected, ConditionLocations.CameraSetup, null));
            }
            else
            {
                FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.CameraInitialStatusReportTimeout, ConditionLocations.CameraSetup, null));
            }
        }
    }
}
