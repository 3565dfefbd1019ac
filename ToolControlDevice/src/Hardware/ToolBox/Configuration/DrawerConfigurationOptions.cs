using System.ComponentModel;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum DrawerConfigurationOptions
    {
        Standard8Drawer,
        Standard7Drawer,
        Custom,
    }
}
