/*
 * TypeDescriptor hands out LocalizedEnumConverter for this enum; members count from 0 in order, so
 * Undefined is 0 and the default, and DeviceToolStatus is 9.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum DashboardWidgetTypes
    {
        Undefined,
        SystemStatus,
        DeviceStatusList,
        WorkLocationStatusList,
        EmployeeIssuedToolsBarGraph,
        WorkLocationsIssuedToolsBarGraph,
        DeviceIssuedToolsBarGraph,
        RecentEvents,
        CustomReport,
        DeviceToolStatus,
    }
}
