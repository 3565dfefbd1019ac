using System;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    public interface ILockerHalBatteryControlBoard : IToolboxHalBatteryControlBoard
    {
        Hardware.DoorStatus.IDoorStatusProvider DoorStatusInterface { get; set; }
    }

    public interface IToolboxHalBatteryControlBoard
    {
        Interfaces.IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
        BatteryStatus.IBatteryStatusProvider BatteryStatusInterface { get; set; }
    }

    public class Initializer : Interfaces.IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private const string BATTERY_CONTROL_SERIAL_PORT = "COM2";

        private Action<ConditionInfo> mCallback;
        private HardwareInterface mHardwareInterface;

        private readonly ILockerHalBatteryControlBoard mLockerHAL;
        private readonly IToolboxHalBatteryControlBoard mToolboxHAL;
        private readonly FirmwareVersions mFirmwareVersions;
        private readonly BatteryControlConfig mBatteryControlConfig;

        private BatteryControlBootloader mBootloader;

        public Initializer(ILockerHalBatteryControlBoard hal, FirmwareVersions versionInfo, BatteryControlConfig batteryControlConfig)
            : this(hal as IToolboxHalBatteryControlBoard, versionInfo, batteryControlConfig)
        {
            mLockerHAL = hal;
        }

        public Initializer(IToolboxHalBatteryControlBoard hal, FirmwareVersions versionInfo, BatteryControlConfig batteryControlConfig)
        {
            mToolboxHAL = hal;
            mFirmwareVersions = versionInfo;
            mBatteryControlConfig = batteryControlConfig;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            try
            {
                if (!SerialPortIsAvailable())
                {
                    FinishProcess(new ConditionInfo(ConditionCodes.SerialPortNotAvailable, ConditionLocations.BatteryControlSerialPort, BATTERY_CONTROL_SERIAL_PORT));
                    return;
                }

                mHardwareInterface = new HardwareInterface(BATTERY_CONTROL_SERIAL_PORT);
                mBootloader = new BatteryControlBootloader(mHardwareInterface, mFirmwareVersions);
                mBootloader.StatusUpdated += OnBootloaderStatusUpdated;
                mBootloader.Start(OnBootloaderResult);
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.BatteryControlSerialPort, ex.Message));
            }
        }

        private void OnBootloaderStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(GUIStrings.BatteryControlBoard + ": " + status);
        }

        private void FinishProcess(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                var batteryControlHW = new BatteryControlHW(mHardwareInterface, mBatteryControlConfig);
                mToolboxHAL.BatteryStatusInterface = batteryControlHW.BatteryStatusProvider;
                mToolboxHAL.SystemPowerControllerInterface = batteryControlHW;

                if (mLockerHAL != null)
                {
                    mLockerHAL.DoorStatusInterface = batteryControlHW.DoorStatusProvider;
                }
            }
            else
            {
                Common.Log.Write(Common.Log.Type.Warn, result.DevInfo());
            }

            mCallback?.Invoke(result);

            if (mBootloader != null)
            {
                mBootloader.StatusUpdated -= OnBootloaderStatusUpdated;
                mBootloader.Dispose();
                mBootloader = null;
            }
        }

        private void OnBootloaderResult(ConditionInfo result)
        {
            Common.Log.Write(result);
            FinishProcess(result);
        }

        private bool SerialPortIsAvailable()
        {
            return System.IO.Ports.SerialPort.GetPortNames().Contains(BATTERY_CONTROL_SERIAL_PORT);
        }
    }
}
