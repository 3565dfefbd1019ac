using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Numbered by position, so new kinds go at the end; Unrecognized is 0 and so is the default.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum DeviceHardwareTypes
    {
        Unrecognized,
        Toolbox,
        Locker,
        RfidToolbox,
        EmulatorToolbox,
        ToolCrib,
        EmulatorLocker,
        ToolKiosk,
        EmulatorToolKiosk,
        Portal,
        EmulatorPortal,
    }
}
