using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Kinds of report; the value is stored as the report type id.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ReportTypes
    {
        AccessSummary = 1,
        AllToolsSimple,
        DeviceAccess,
        DeviceMaintenance,
        EventHistory,
        HomeInventory,
        HomelessTools,
        Kitting,
        LocationInventory,
        MasterToolInventory,
        OneToOne,
        OnLoan,
        ToolEventsReport,
        ToolInventory,
        ToolInventoryStates,
        ToolIssuedStates,
        ToolMaintenance,
        ToolMaintenanceStates,
        ToolQuantityMonitorReOrder,
        ToolQuantityMonitorRestock,
        ToolReceiptCount,
        ToolReceiptDetail,
        ToolReceiptModel,
        ToolRegistrationSummary,
        ToolsCheckedOut,
        ToolsInProcess,
        ToolsIssued,
        ToolStateInProcess,
        ToolStatus,
        ToolStatusStates,
        ToolUsage,
        WorkLists,
    }
}
