/*
 * Builds event-log records for tool synchronisation on a device: a tool's value cleared because
 * another tool holds it uniquely, and inventory updates for a drawer or by RFID. Each factory
 * fills a new record directly, using the current UTC time when no time is given.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events.Device
{
    public static class ToolSyncLogBuilder
    {
        /// <summary>
        /// Two tools are recorded: ToolId is the tool that lost the value, and DataIDIs, under the
        /// Tools data type, is the tool that keeps it. Data joins field and value, so fieldName
        /// "Serial" with info "A1" gives "Serial: A1".
        /// </summary>
        public static WcfEventLog InfoClearedDueToConflict(
            DateTime? eventTime,
            int deviceLocationId,
            int locationSourceId,
            bool needsPocketLookup,
            int clearedInfoToolId,
            int uniqueOwnerToolId,
            string fieldName,
            string info) =>
            new WcfEventLog
            {
                Action = LogActions.ToolSyncInfoClearedDueToUniqueConflict,
                EventTime = eventTime ?? DateTime.UtcNow,
                DeviceID = deviceLocationId,
                LocationSourceID = locationSourceId,
                NeedsPocketLookup = needsPocketLookup,
                ToolId = clearedInfoToolId,
                DataType = EventLogDataTypes.Tools,
                DataIDIs = uniqueOwnerToolId,
                Data = fieldName + ": " + info
            };

        public static WcfEventLog InventoryUpdatedDrawer(
            DateTime? eventTime,
            int locationSourceId,
            int employeeId,
            int drawer) =>
            new WcfEventLog
            {
                Action = LogActions.DeviceInventoryUpdatedDrawer,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
                Drawer = drawer
            };

        /// <summary>
        /// Unlike the drawer update, this sets no drawer and no data fields.
        /// </summary>
        public static WcfEventLog InventoryUpdatedRFID(
            DateTime? eventTime,
            int locationSourceId,
            int employeeId) =>
            new WcfEventLog
            {
                Action = LogActions.DeviceInventoryRFIDUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId
            };
    }
}
