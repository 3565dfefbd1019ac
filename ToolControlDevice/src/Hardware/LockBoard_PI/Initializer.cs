using System;
using Common;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlHardware;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
    /// <summary>
    /// Finds out whether the lock board that connects is a Raspberry Pi lock board: it asks for the
    /// boot status, and a version and checksum that FirmwareConsts.IsLockBoardPi accepts make it
    /// one. The Pi board is not flashed from here; once it takes the lock delays it is handed to
    /// the HAL and the result is Success. Any other board, or none connecting within the wait,
    /// gives LegacyHardwareDetected, so the legacy battery control and lock board initializers run
    /// instead (a legacy lock board may be powered only by its battery control board).
    /// </summary>
    public class Initializer : IHardwareInitializer
    {
        private const int CONNECTION_TIMEOUT_SECONDS = 8;
        private const int COMMAND_RETRY_ATTEMPTS = 2;

        public event Action<string> StatusUpdated;

        private readonly IHalLockBoard_PI mHal;
        private readonly WcfDeviceParameters mDeviceParameters;
        private readonly object mResultsLock = new object();
        private Action<ConditionInfo> mCallback;
        private HardwareInterface mHardwareInterface;
        private LockBoardHW mLockBoard;
        private CommunicationRetryer mRetryMonitor;
        private TimerWithStatusUpdate mTimeoutTimer;
        private bool mResultsSent;

        public Initializer(IHalLockBoard_PI hal, FirmwareVersions versionInfo, WcfDeviceParameters deviceParameters)
        {
            mHal = hal;
            mDeviceParameters = deviceParameters;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mResultsSent = false;
            mCallback = callback;
            try
            {
                mHardwareInterface = new HardwareInterface();
                mHardwareInterface.MessageReceived += OnMessageReceived;
                mHardwareInterface.ConnectionChangedEvent += OnConnectionChanged;
                mRetryMonitor = new CommunicationRetryer(COMMAND_RETRY_ATTEMPTS, "LockBoardPi");
                mTimeoutTimer = new TimerWithStatusUpdate();
                mTimeoutTimer.StartTimer(CONNECTION_TIMEOUT_SECONDS, ToolControlSystem.LocalizedText.GUIStrings.Connecting, OnStatusUpdate,
                    () => Finish(new ConditionInfo(ConditionCodes.LegacyHardwareDetected, ConditionLocations.LockBoard)));
                mHardwareInterface.StartConnecting();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Finish(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.LockBoard));
            }
        }

        private void OnStatusUpdate(string status)
        {
            StatusUpdated?.Invoke(ToolControlSystem.LocalizedText.GUIStrings.LockBoardPi + ": " + status);
        }

        private void OnConnectionChanged(object sender, bool isConnected)
        {
            if (isConnected)
            {
                mTimeoutTimer.StopTimer();
                mRetryMonitor.SendCommandWithRetry(() => mHardwareInterface.CommandSend(HardwareCommands.GetBootStatus, new byte[0]),
                    () => Finish(new ConditionInfo(ConditionCodes.ResponseTimeout, ConditionLocations.LockBoard)),
                    HardwareTimeouts.SHORT);
            }
        }

        private void OnMessageReceived(HardwareCommands command, byte[] payload)
        {
            if (command != HardwareCommands.ReportBootStatus)
            {
                return;
            }
            mRetryMonitor.CommandWasSuccessful();
            try
            {
                var status = new BootStatusResponse(payload);
                Log.Write("LockBoardPi: " + status.LogInfo());
                if (FirmwareConsts.IsLockBoardPi(status.Version, status.StoredChecksum))
                {
                    SendLockDelays();
                }
                else
                {
                    Finish(new ConditionInfo(ConditionCodes.LegacyHardwareDetected, ConditionLocations.LockBoard));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Finish(new ConditionInfo(ConditionCodes.BadResponse, ConditionLocations.LockBoard));
            }
        }

        /// <summary>
        /// As the legacy lock board, the Pi gets the configured lock delays before it is used; it
        /// is handed to the HAL only when it takes them.
        /// </summary>
        private void SendLockDelays()
        {
            mHardwareInterface.MessageReceived -= OnMessageReceived;
            mHardwareInterface.ConnectionChangedEvent -= OnConnectionChanged;
            mLockBoard = new LockBoardHW(mHardwareInterface);
            mLockBoard.SendCommandToDevice(new SetLockDelayCommand(mDeviceParameters.UnlockDelayCount, mDeviceParameters.LockDelayCount,
                result => Finish(new ConditionInfo(result == CommandResults.Success ? ConditionCodes.Success : ConditionCodes.UndefinedError,
                    ConditionLocations.LockBoard))));
        }

        /// <summary>
        /// Reports once per Start. On success the connected board goes to the HAL; otherwise the
        /// link is closed so that the legacy lock board initializer can listen on the same port.
        /// </summary>
        private void Finish(ConditionInfo result)
        {
            lock (mResultsLock)
            {
                if (mResultsSent)
                {
                    return;
                }
                mResultsSent = true;
            }

            mTimeoutTimer?.Dispose();
            mRetryMonitor?.Dispose();
            if (mHardwareInterface != null)
            {
                mHardwareInterface.MessageReceived -= OnMessageReceived;
                mHardwareInterface.ConnectionChangedEvent -= OnConnectionChanged;
            }
            if (result.Condition == ConditionCodes.Success)
            {
                mHal.SetSystemModeInterface = mLockBoard;
                mHal.CameraPowerControllerInterface = mLockBoard;
                mHal.SystemPowerControllerInterface = mLockBoard;
                mHal.LockStatusInterface = mLockBoard.LockStatusProvider;
                mHal.DrawerStateChangeProvider = mLockBoard.DrawerStateChangeEventProvider;
            }
            else if (mLockBoard != null)
            {
                mLockBoard.Dispose();
            }
            else
            {
                mHardwareInterface?.Dispose();
            }
            mHardwareInterface = null;
            mLockBoard = null;
            mCallback?.Invoke(result);
        }
    }
}
