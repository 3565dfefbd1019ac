using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockStatus;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
    /// <summary>
    /// What the Raspberry Pi lock board serves on its own: system modes, camera and system power,
    /// the lock and the drawers (the legacy cabinets need a battery control board and a lock board
    /// for these).
    /// </summary>
    public interface IHalLockBoard_PI
    {
        IHardwareCommandExecuter SetSystemModeInterface { get; set; }
        IHardwareCommandExecuter CameraPowerControllerInterface { get; set; }
        IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
        ILockStatusProvider LockStatusInterface { get; set; }
        IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; set; }
    }
}
