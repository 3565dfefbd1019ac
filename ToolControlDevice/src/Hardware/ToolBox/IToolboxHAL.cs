using ToolControlDevice.Hardware.Interfaces;
using System.Collections.Generic;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.LockBoard_PI;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.Commands;
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Toolbox
{
    public interface IToolboxHAL : IToolboxHalBatteryControlBoard, IHalLockBoard, IHalLockBoard_PI
    {
        bool SupportsSetSystemMode { get; set; }

        // Both lock board interfaces (and the battery board's) name these; one property serves all.
        new IHardwareCommandExecuter SetSystemModeInterface { get; set; }
        new IHardwareCommandExecuter CameraPowerControllerInterface { get; set; }
        new IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
        new ToolControlDevice.Hardware.LockStatus.ILockStatusProvider LockStatusInterface { get; set; }
        new ToolControlDevice.Hardware.DrawerState.IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; set; }

        void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback);

        void SetSystemModeManaged(IDeviceChangeStateTransitionHelper helper);

        //camera board 1 interface
        IStitchedImageSetProvider StichedImageProvider { get; set; }
        IToolDetectionSummaryEventProvider ToolDetectEventProvider { get; set; }
        IEnumerable<IHardwareCommandExecuter> CameraSetInterface { get; set; }
        List<CameraCalibrationData> CameraCalibrationDataSet { get; set; }

        IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters, WcfConfig deviceConfig);
        void ShutoffCameras(Action<CommandResults> callback);
        void Shutdown(int removePowerSeconds, Action<CommandResults> callback);
    }
}
