/*
 * Builds event-log records for status changes on a tool. The three public methods each pick a
 * LogActions value and delegate to the private Changed, which is the only place the record is
 * filled. Context beyond the tool and its home location (work order, generic and work locations,
 * session and device) is read from an EventLogInfo. ChangeRequested builds its own EventLogInfo
 * holding only the device location.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// All status entries go through Changed, so every one gets DataType StatusTypes with the
    /// status type id in DataIDIs.
    /// </summary>
    public class ToolStatusLogBuilder
    {
        /// <summary>
        /// employeeId is the actor, and statusEmployeeId is the employee the status concerns,
        /// stored as AffectedEmployeeId. Only the actor id is normalised below.
        /// </summary>
        private static WcfEventLog Changed(
            LogActions action,
            int? employeeId,
            int? statusEmployeeId,
            int toolId,
            int locationHomeId,
            int? locationHomeParentId,
            int statusTypeId,
            EventLogInfo eventLogInfo,
            DateTime? eventTime,
            string data = null)
        {
            // A negative actor id becomes null, so -1 is logged as no employee, while 0 and
            // positive ids pass through. A null employeeId compares as false here and stays null.
            if (employeeId < 0)
            {
                employeeId = null;
            }
            WcfEventLog log = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = statusEmployeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                WorkOrder = eventLogInfo.WorkOrder,
                LocationGenericID = eventLogInfo.LocationGeneric?.Id,
                LocationDestID = eventLogInfo.WorkLocation?.Id,
                ParentDestID = eventLogInfo.WorkLocationParentId,
                SessionID = eventLogInfo.SessionID,
                DeviceID = eventLogInfo.DeviceLocationId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = statusTypeId,
                Data = data,
            };
            return log;
        }   

        /// <summary>
        /// eventTime defaults to null, so omitting it stamps the entry with DateTime.UtcNow inside
        /// Changed.
        /// </summary>
        public static WcfEventLog Added(
            int? employeeId,
            int? statusEmployeeId,
            int toolId,
            int locationHomeId,
            int? locationHomeParentId,
            int statusTypeId,
            EventLogInfo eventLogInfo,
            DateTime? eventTime = default,
            string data = null)
        {
            return Changed(LogActions.ToolStatusAdded, employeeId, statusEmployeeId, toolId, locationHomeId, locationHomeParentId, statusTypeId, eventLogInfo, eventTime, data);
        }

        public static WcfEventLog Deleted(
            int? employeeId,
            int? statusEmployeeId,
            int toolId,
            int locationHomeId,
            int? locationHomeParentId,
            int statusTypeId,
            EventLogInfo eventLogInfo,
            DateTime? eventTime = default,
            string data = null)
        {
            return Changed(LogActions.ToolStatusDeleted, employeeId, statusEmployeeId, toolId, locationHomeId, locationHomeParentId, statusTypeId, eventLogInfo, eventTime, data);
        }

        public static WcfEventLog ChangeRequested(
            bool isClearRequest,
            int? employeeId,
            int? statusEmployeeId,
            int toolId,
            int locationHomeId,
            int? locationHomeParentId,
            int statusTypeId,
            int deviceLocationId,
            DateTime? eventTime = default,
            string data = null)
        {
            // isClearRequest only chooses between the clear and the plain request action. The
            // EventLogInfo created here carries just the device location, so work order, session
            // and the generic and work locations keep the defaults of a new EventLogInfo.
            return Changed(
                isClearRequest
                    ? LogActions.ToolStatusChangeRequestedClear
                    : LogActions.ToolStatusChangeRequested,
                employeeId,
                statusEmployeeId,
                toolId,
                locationHomeId,
                locationHomeParentId,
                statusTypeId,
                new EventLogInfo
                {
                    DeviceLocationId = deviceLocationId,
                },
                eventTime,
                data);
        }
    }
}
