using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// The main hardware of a device by its configured hardware type: the toolbox or the locker,
    /// simulated on an emulator; the variants without a locking mechanism use the hardware of
    /// their locking counterpart, as DeviceStateManagerFactory pairs them.
    /// </summary>
    public static class DeviceHardwareFactory
    {
        public static IMainHwInterface GetMainHwInterface(IDeviceInfo info, WcfDeviceParameters deviceParameters)
        {
            switch (deviceParameters.HardwareConfig)
            {
                case DeviceHardwareTypes.Toolbox:
                case DeviceHardwareTypes.Chute_NoLockingMechanism:
                    return new ToolboxHardware(info, deviceParameters);
                case DeviceHardwareTypes.EmulatorToolbox:
                    return new ToolboxHardware(info, deviceParameters, true);
                case DeviceHardwareTypes.Locker:
                case DeviceHardwareTypes.Drawer_NoLockingMechanism:
                    return new LockerHardware(info, deviceParameters);
                case DeviceHardwareTypes.EmulatorLocker:
                    return new LockerHardware(info, deviceParameters, true);
                default:
                    throw new NotSupportedException($"No main hardware for configuration: {deviceParameters.HardwareConfig}");
            }
        }
    }
}
