/*
 * Turns one change to an issued-tool record into a WcfEventLog entry, with one static factory per
 * kind of change. Every factory fills the same core fields: a LogActions code, the event time (the
 * current UTC time when none is given), the employeeId argument, and the tool's affected employee,
 * tool, location, generic and work order, plus the source and destination parent locations passed
 * in. Some factories also take a prior value and put it beside the tool's current value in Data or
 * Quantity. The factories share no state and can be called in any order.
 */
namespace ToolControlOperations.EventLog.DbChange
{
    using System;
    using global::ToolControlSystem.Enums;
    using global::ToolControlSystem.Wcf;

    /// <summary>
    /// Builds descriptive domain event logs for IssuedTool aggregate changes (employee, location, quantity).
    /// </summary>
    public static class IssuedToolLogBuilder
    {
        /// <summary>
        /// AffectedEmployeeId comes from employeeIdWas rather than from the tool, so the entry
        /// names the prior employee even if the tool passed in no longer carries one; every other
        /// tool field is read from issuedToolIs. As in every factory here, a null tool throws
        /// NullReferenceException when its properties are read.
        /// </summary>
        public static WcfEventLog EmployeeRemoved(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId, int employeeIdWas)
        {
            // LocationSourceID gets locationHomeId while LocationDestID gets the tool's
            // LocationId, the same split used by every factory down to WorkOrderChanged; eventTime
            // null is replaced by DateTime.UtcNow read when this object is built.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolEmployeeRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = employeeIdWas,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// AffectedEmployeeId is read from the tool itself, so the entry records whatever employee
        /// the tool carries at call time; pass the tool after the new employee has been set.
        /// </summary>
        public static WcfEventLog EmployeeAdded(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolEmployeeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Everything is read from issuedToolWas, so LocationGenericID holds the removed generic
        /// only if the caller passes the tool as it was before the change; passing the updated tool
        /// would log its new GenericId instead.
        /// </summary>
        public static WcfEventLog GenericRemoved(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolWas,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolGenericRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolWas.EmployeeId,
                ToolId = issuedToolWas.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolWas.LocationId,
                LocationGenericID = issuedToolWas.GenericId,
                WorkOrder = issuedToolWas.WorkOrder,
            };
        }

        /// <summary>
        /// Mirror of GenericRemoved with a different action code, reading the tool after the change
        /// so LocationGenericID holds its GenericId as passed.
        /// </summary>
        public static WcfEventLog GenericAdded(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolGenericAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Carries no extra value: the action code alone marks the change, and every other field is
        /// the tool's state as passed.
        /// </summary>
        public static WcfEventLog InTransitDisabled(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolInTransitDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Data holds the old and new issue times with the label "UTC: ", built by
        /// EventLog.FormatDataFieldForChangeWithLabel; both DateTime values go through ToString()
        /// with no format, so the text follows the current thread culture.
        /// </summary>
        public static WcfEventLog IssuedTimeChanged(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId, DateTime issuedTimeWas)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolTimeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
                Data = EventLog.FormatDataFieldForChangeWithLabel("UTC: ", issuedTimeWas.ToString(), issuedToolIs.IssuedTime.ToString())
            };
        }

        /// <summary>
        /// Like GenericRemoved, reads the tool in its prior state, so LocationDestID holds the
        /// LocationId before the change provided the caller passes the old tool.
        /// </summary>
        public static WcfEventLog LocationRemoved(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolWas,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolLocationRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolWas.EmployeeId,
                ToolId = issuedToolWas.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolWas.LocationId,
                LocationGenericID = issuedToolWas.GenericId,
                WorkOrder = issuedToolWas.WorkOrder,
            };
        }

        /// <summary>
        /// Reads the tool after the change, so LocationDestID holds its LocationId as passed.
        /// </summary>
        public static WcfEventLog LocationAdded(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolLocationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Quantity holds the signed change, new minus old, while Data holds both values as text: a
        /// tool going from 5 to 3 gives Quantity 3 - 5 = -2 and Data built from "5" and "3". The
        /// action is IssuedToolQtyIssued whichever way the quantity moved, so an increase and a
        /// decrease differ only by the sign of Quantity.
        /// </summary>
        public static WcfEventLog QuantityChanged(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId, decimal quantityWas)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolQtyIssued,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
                Quantity = issuedToolIs.Quantity - quantityWas,
                Data = EventLog.FormatDataFieldForChange(quantityWas.ToString(), issuedToolIs.Quantity.ToString())
            };
        }

        /// <summary>
        /// Data pairs workOrderWas with the tool's current WorkOrder, which also fills the
        /// WorkOrder field, so the old work order survives only in Data.
        /// </summary>
        public static WcfEventLog WorkOrderChanged(DateTime? eventTime, int employeeId, WcfIssuedTool issuedToolIs,
            int locationHomeId, int locationSourceParentId, int? locationDestParentId, string workOrderWas)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolWorkOrderChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedToolIs.EmployeeId,
                ToolId = issuedToolIs.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationHomeId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedToolIs.LocationId,
                LocationGenericID = issuedToolIs.GenericId,
                WorkOrder = issuedToolIs.WorkOrder,
                Data = EventLog.FormatDataFieldForChange(workOrderWas, issuedToolIs.WorkOrder)
            };
        }

        /// <summary>
        /// Unlike the factories above, the source location is given directly as locationSourceId,
        /// and the session and device are recorded. The issued amount appears twice, as a number in
        /// Quantity and as text in Data: issuing 4m gives Quantity 4 and Data "4".
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, WcfIssuedTool issuedTool,
            int locationSourceId, int locationSourceParentId, int? locationDestParentId, decimal quantityToIssue,
            int? sessionId, int deviceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedTool.EmployeeId,
                ToolId = issuedTool.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationSourceId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedTool.LocationId,
                LocationGenericID = issuedTool.GenericId,
                WorkOrder = issuedTool.WorkOrder,
                Quantity = quantityToIssue,
                SessionID = sessionId,
                DeviceID = deviceId,
                Data = quantityToIssue.ToString()
            };
        }

        /// <summary>
        /// Quantity is the amount returned, not a difference; Data joins it with oldQuantity as
        /// "returned / old", so returning 2 with oldQuantity 5 gives Data "2 / 5", and oldQuantity
        /// appears nowhere else.
        /// </summary>
        public static WcfEventLog Returned(DateTime? eventTime, int employeeId, WcfIssuedTool issuedTool,
            int locationSourceId, int locationSourceParentId, int? locationDestParentId, decimal quantityToReturn,
            decimal oldQuantity, int? sessionId, int deviceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolReturned,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedTool.EmployeeId,
                ToolId = issuedTool.ToolId,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationSourceId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedTool.LocationId,
                LocationGenericID = issuedTool.GenericId,
                WorkOrder = issuedTool.WorkOrder,
                Quantity = quantityToReturn,
                SessionID = sessionId,
                DeviceID = deviceId,
                Data = quantityToReturn.ToString() + " / " + oldQuantity.ToString()
            };
        }
        /// <summary>
        /// The status goes into DataIDIs under StatusTypes rather than into Data, so
        /// readers of the log must look it up through DataType.
        /// </summary>
        public static WcfEventLog BadStatus(DateTime? eventTime, int employeeId, WcfIssuedTool issuedTool, int locationSourceId, int locationSourceParentId, int? locationDestParentId, int? sessionId, int deviceId, int statusTypeId)
        {
            // Quantity and Data stay unset; otherwise the entry carries the same tool, location,
            // session and device fields as Added and Returned.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolBadStatus,
                EventTime = eventTime ?? DateTime.UtcNow,
                ParentSourceID = locationSourceParentId,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
                AffectedEmployeeId = issuedTool.EmployeeId,
                ToolId = issuedTool.ToolId,
                ParentDestID = locationDestParentId,
                LocationDestID = issuedTool.LocationId,
                LocationGenericID = issuedTool.GenericId,
                WorkOrder = issuedTool.WorkOrder,
                SessionID = sessionId,
                DeviceID = deviceId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = statusTypeId
            };
        }
    }
}
