/*
 * TypeDescriptor hands out LocalizedEnumConverter for this enum; its fourteen members run from
 * DashboardTab at 0, the default, to Generic at 13.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum HotLinkTargetTypes
    {
        DashboardTab,
        LocationsTab,
        GroupsTab,
        EmployeesTab,
        ToolsTab,
        ToolsTabMaintenanceSubTab,
        ToolsOverlay,
        PersonalToolsOverlay,
        HistoryTabForensics,
        EmployeeSignature,
        IssuedToolCustodyTransferFromEmployee,
        ToolQuantityUpdate,
        ToolStatesIssuedSubTabMgdOut,
        Generic,
    }
}
