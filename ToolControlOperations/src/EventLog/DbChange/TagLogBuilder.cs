/*
 * Builds event-log records for tags attached to one of three kinds of owner: a tool, a location or
 * a master tool. Each Added/Deleted pair differs only in Action (TagAdded versus TagDeleted), and
 * the tag text is stored unchanged in Data. The owner kind shows in which fields are filled: tool
 * entries set ToolId plus the home and parent location, location entries set only the location
 * pair, and master tool entries use DataType MasterTools with the id in DataIDIs. Each record is
 * only built and returned.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class TagLogBuilder
    {
        /// <summary>
        /// locationHomeId lands in LocationSourceID and locationParentId in ParentSourceID; both
        /// are plain ints, so swapping them still compiles but files the entry under the wrong
        /// location.
        /// </summary>
        public static WcfEventLog ToolAdded(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationParentId,
            string tag)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.TagAdded,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationParentId,
                Data = tag,
            };
            return log;
        }

        public static WcfEventLog ToolDeleted(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int locationParentId,
            string tag)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.TagDeleted,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationParentId,
                Data = tag,
            };
            return log;
        }   

        /// <summary>
        /// Same shape as ToolAdded without ToolId, so the entry's only subject is the location pair
        /// given here.
        /// </summary>
        public static WcfEventLog LocationAdded(
            System.DateTime? eventTime,
            int employeeId,
            int locationId,
            int locationParentId,
            string tag)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.TagAdded,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = tag,
            };
            return log;
        }

        /// <summary>
        /// Mirror of LocationAdded with TagDeleted; the removed tag text is recorded so the entry
        /// still names what was taken off.
        /// </summary>
        public static WcfEventLog LocationDeleted(
            System.DateTime? eventTime,
            int employeeId,
            int locationId,
            int locationParentId,
            string tag)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.TagDeleted,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = tag,
            };
            return log;
        }   

        /// <summary>
        /// Master tool tag. There is no location here, so ParentSourceID is pinned to
        /// EventLog.ROOT_LOCATION_ID. The master tool is identified through DataType MasterTools
        /// plus DataIDIs, not through ToolId.
        /// </summary>
        public static WcfEventLog MasterToolAdded(
            System.DateTime? eventTime,
            int employeeId,
            int masterToolId,
            string tag)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.TagAdded,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = tag,
            };
            return log;
        }

        /// <summary>
        /// Mirror of MasterToolAdded with TagDeleted; ParentSourceID is again the root constant and
        /// no location fields are set.
        /// </summary>
        public static WcfEventLog MasterToolDeleted(
            System.DateTime? eventTime,
            int employeeId,
            int masterToolId,
            string tag)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.TagDeleted,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = tag,
            };
            return log;
        }   
    }
}
