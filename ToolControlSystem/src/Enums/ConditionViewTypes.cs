using System;


namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Columns which are in ToolsConditionsViewModel.ToolStatusTotals view and are located to the right of Employee column
    /// Make sure both ConditionViewTypes enum and ToolsConditionsViewModel.ToolStatusTotals stored procedure are in
    /// sync.
    /// </summary>
    [Flags]
    public enum ConditionViewTypes
    {
        //placed here so that BitwizeCondition property of ToolViewModel is equal across queries in all WCF, AdminClient, and DeviceService components
        NoCondition = 0,
        /// <summary>
        /// Each member is its own bit, so a tool's conditions combine into one value; bit positions
        /// must match the stored procedure columns, e.g. KitOrphan plus IndicatorIssued gives 1 | 4
        /// = 5.
        /// </summary>
        KitOrphan = 1,
        IndicatorIssuedConsumable = 1 << 1,
        IndicatorIssued = 1 << 2,
        IndicatorMaintenanceWarned = 1 << 3,
        KitBelowMinQuantity = 1 << 4,
        KitNeedsInstance = 1 << 5,
        WaitingForCourier = 1 << 6,
        WaitingForEmployee = 1 << 7,
        InTransit = 1 << 8,
        IndicatorMaintenanceAlert = 1 << 9,
        IndicatorAlert = 1 << 10,
        IndicatorMgdOut_Maint = 1 << 11,
        IndicatorMgdOut = 1 << 12,
    }
}
