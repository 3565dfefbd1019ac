/*
 * Runs locker hardware startup as a chain of asynchronous steps. It logs firmware version info,
 * initializes the battery control board and, only if that reports Success, initializes the RFID
 * reader; the last result reached goes to the caller's callback. The running step's initializer is
 * held in mCurrentInitializer, and its status messages are forwarded through StatusUpdated until
 * it reports back. Start must be called first so the callback and version info exist before any
 * step runs.
 */
using System;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    public class Initializer : IHardwareInitializer
    {
        /// <summary>
        /// Must implement ILockerHalBatteryControlBoard, or the cast in
        /// StartBatteryControlBoardInitialization throws.
        /// </summary>
        private HwAbstractionLayer mHardwareResult;
        private Action<ConditionInfo> mCallback;
        FirmwareVersions mVersionInfo;
        /// <summary>
        /// Initializer of the step now running, which the result handlers unsubscribe from; cleared
        /// in FinishProcess.
        /// </summary>
        IHardwareInitializer mCurrentInitializer;

        private readonly WcfDeviceParameters mDeviceParameters;

        public event Action<string> StatusUpdated;

        public Initializer(HwAbstractionLayer buildTarget, WcfDeviceParameters deviceParameters)
        {
            mHardwareResult = buildTarget;
            mDeviceParameters = deviceParameters;
        }

        private void OnInitializerStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(status);
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            mVersionInfo = new FirmwareVersions();

            Common.Log.Write(mVersionInfo.LogInfo());

            StartBatteryControlBoardInitialization();
        }

        private void StartBatteryControlBoardInitialization()
        {
            mCurrentInitializer = new BatteryControlBoard.Initializer((ILockerHalBatteryControlBoard) mHardwareResult, mVersionInfo, mDeviceParameters.RechargeableHardwareConfig);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;
            mCurrentInitializer.Start(OnBatteryControlBoardInitializationResult);
        }
        
        private void OnBatteryControlBoardInitializationResult(ConditionInfo result)
        {
            // Unsubscribe before moving on, so a finished step's later messages are not forwarded
            // alongside the next step's.
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;

            // A failed battery board step skips the RFID reader and hands its own result straight
            // to the caller.
            if (result.Condition == ConditionCodes.Success)
                StartRFIDReaderInitialization();
            else
                FinishProcess(result);
        }

        private void StartRFIDReaderInitialization()
        {
            mCurrentInitializer = new RfidReader.Initializer(mHardwareResult);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;
            mCurrentInitializer.Start(OnRFIDReaderInitializationResult);
        }

        private void OnRFIDReaderInitializationResult(ConditionInfo result)
        {
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            FinishProcess(result);
        }

        private void InterrogateDoorState(ConditionInfo result)
        {

        }

        private void OnInterrogateDoorStateResult(ConditionInfo result)
        {
        }
        
        private void FinishProcess(ConditionInfo result)
        {
            // Dropping the reference ends the chain, so no finished step stays held by this
            // object.
            mCurrentInitializer = null;
            mCallback?.Invoke(result);
        }
    }
}
