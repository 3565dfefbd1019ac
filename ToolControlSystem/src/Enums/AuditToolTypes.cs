using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Which tools an audit type covers; None means the audit checks no tools.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum AuditToolTypes
    {
        None = 0,
        ALERTED,
        ALL,
        AtLocation,
        EmployeeKitTools,
        EmployeeTools,
        EmployeeTurnInTools,
        ISSUED,
        Item,
        KitTools,
        Maintenance,
        MAINTENANCED,
        MissingTools,
        Online,
        ShiftMachineTools,
        STATUSED,
        Tool,
        UnassignedTools,
    }
}
