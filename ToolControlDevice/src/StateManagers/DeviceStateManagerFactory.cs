/*
 * Chooses the state manager for a device from its hardware configuration: toolbox, emulator
 * toolbox and chute configurations get a ToolboxStateManager, locker, emulator locker and drawer
 * configurations get a LockerStateManager, and ToolCrib gets a ToolCribStateManager built from the
 * mediator alone.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    public static class DeviceStateManagerFactory
    {
        public static IStateManager GetHardwareLayer(IMediator mediator, WcfDeviceParameters deviceParameters)
        {
            switch (deviceParameters.HardwareConfig)
            {
                
                case DeviceHardwareTypes.ToolCrib:
                    return new ToolControlDevice.StateManagers.ToolCribStateManager(mediator);
                case DeviceHardwareTypes.Toolbox:
                case DeviceHardwareTypes.EmulatorToolbox:
                    return new ToolboxStateManager(mediator, deviceParameters);
                case DeviceHardwareTypes.Locker:
                case DeviceHardwareTypes.EmulatorLocker:
                    return new LockerStateManager(mediator, deviceParameters);
                case DeviceHardwareTypes.Chute_NoLockingMechanism:
                    return new ToolboxStateManager(mediator, deviceParameters);
                case DeviceHardwareTypes.Drawer_NoLockingMechanism:
                    return new LockerStateManager(mediator, deviceParameters);
                default:
                    // Any configuration not listed fails here instead of returning null.
                    throw new System.NotSupportedException($"Unsupported hardware configuration: {deviceParameters.HardwareConfig}");
            }
        }
    }
}
