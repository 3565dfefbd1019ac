using System;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Pocket records name a real location and parent instead of the root location, and carry the
    /// pocket id as typed data.
    /// </summary>
    public static class PocketLogBuilder
    {
        /// <summary>
        /// Builds a single event log representing a change to the tolerance/decode radius of a pocket
        /// </summary>
        public static WcfEventLog ToleranceChanged(DateTime? eventTime, int employeeId, int pocketId, int locationHomeId, int locationParentId, int? currentToolId, int drawer, string toleranceWas, string toleranceIs)
        {
            // ToolId is nullable because a pocket may be empty when its tolerance changes.
            // DataType Pockets together with DataIDIs tells readers which pocket the tolerance
            // strings belong to.
            return new WcfEventLog
            {
                Action = LogActions.PocketToleranceUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = currentToolId,
                DataType = EventLogDataTypes.Pockets,
                DataIDIs = pocketId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationParentId,
                Drawer = drawer,
                Data = EventLog.FormatDataFieldForChange(toleranceWas, toleranceIs)
            };
        }
    }
}
