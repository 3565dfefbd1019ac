/*
 * Builds event-log records for changes to a single tool. These cover its lifecycle (added,
 * deactivated, reactivated), identifying fields (custom id, serial number, quantity, two
 * user-defined fields), its links to a home location, master tool or pocket, and colour tags.
 * Every method fills a new WcfEventLog with the action, timestamp, acting employee and ToolId, and
 * returns it without storing it. Most methods record the tool's home location in LocationSourceID
 * and its parent in ParentSourceID, while HomeLocationChanged splits old and new locations into
 * source and destination fields. Text changes pass through the EventLog formatting helpers into
 * Data, and id changes use DataIDWas and DataIDIs under a DataType.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class ToolLogBuilder
    {
        /// <summary>
        /// Added, Deactivated and Reactivated take the same arguments and differ only in Action,
        /// and none of them writes Data. A null eventTime is replaced with DateTime.UtcNow when the
        /// record is built.
        /// </summary>
        public static WcfEventLog Added(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolAdded,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
            };
            return log;
        }

        public static WcfEventLog Deactivated(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolDeactivated,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
            };
            return log;
        }

        public static WcfEventLog Reactivated(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolReactivated,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
            };
            return log;
        }

        /// <summary>
        /// In this signature the home location comes fourth but its parent comes last, after the
        /// two custom id strings. Both ids are ints, so a call with the two swapped still compiles.
        /// </summary>
        public static WcfEventLog CustomIdChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            string customIdWas,
            string customIdIs,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolCustomIDChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChange(customIdWas, customIdIs),
            };
            return log;
        }   

        /// <summary>
        /// A move records the old home in the source pair and the new home in the destination pair.
        /// The old ids are nullable so a tool with no previous home can be logged, while the new
        /// ids are required. For example, moving from location 12 under parent 3 to location 40
        /// under parent 3 gives LocationSourceID 12, ParentSourceID 3, LocationDestID 40 and
        /// ParentDestID 3.
        /// </summary>
        public static WcfEventLog HomeLocationChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int? locationIdWas,
            int? parentIdWas,
            int locationIdIs,
            int parentIdIs)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolHomeLocationChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationIdWas,
                ParentSourceID = parentIdWas,
                LocationDestID = locationIdIs,
                ParentDestID = parentIdIs,
            };
            return log;
        }

        /// <summary>
        /// The master tool link is stored as ids in DataIDWas and DataIDIs under DataType
        /// MasterTools. The old id may be null when no master tool was linked before.
        /// </summary>
        public static WcfEventLog MasterToolChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int? masterToolIdWas,
            int masterToolIdIs,
            int parentSourceId)
        {
            // ToolId and the home location pair are set as in the other tool entries, so the entry
            // can be found both by tool and by master tool.
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolMasterToolChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = masterToolIdWas,
                DataIDIs = masterToolIdIs,
            };
            return log;
        }

        /// <summary>
        /// Pocket ids go into DataIDWas and DataIDIs under DataType Pockets, and both may be null,
        /// so a first assignment and a clearing can both be logged. Unlike the other methods it
        /// also records the device and an optional session, and its argument order puts the pocket
        /// ids before the location ids.
        /// </summary>
        public static WcfEventLog PocketIdChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int? pocketIdWas,
            int? pocketIdIs,
            int locationHomeId,
            int parentSourceId,
            int? sessionId,
            int deviceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolPocketIDChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                DataType = EventLogDataTypes.Pockets,
                DataIDWas = pocketIdWas,
                DataIDIs = pocketIdIs,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                ToolId = toolId,
                DeviceID = deviceId,
                SessionID = sessionId,
            };
            return log;
        }

        /// <summary>
        /// Quantity arrives already as text, so the caller decides its format; the old and new
        /// strings are handed to FormatDataFieldForChange for Data.
        /// </summary>
        public static WcfEventLog QuantityChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            string quantityWas,
            string quantityIs,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolQuantityChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChange(quantityWas, quantityIs),
            };
            return log;
        }

        /// <summary>
        /// The field's title is passed as the label, so the entry shows which user-defined field
        /// changed under the name it has at that moment. UserDefinedField02Change differs only in
        /// Action.
        /// </summary>
        public static WcfEventLog UserDefinedField01Change(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            string userDefinedField01Title,
            string userDefinedField01Was,
            string userDefinedField01Is,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolUserDefined01Change,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(userDefinedField01Title, userDefinedField01Was, userDefinedField01Is),
            };
            return log;
        }

        public static WcfEventLog UserDefinedField02Change(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            string userDefinedField02Title,
            string userDefinedField02Was,
            string userDefinedField02Is,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolUserDefined02Change,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(userDefinedField02Title, userDefinedField02Was, userDefinedField02Is),
            };
            return log;
        }   

        /// <summary>
        /// Same layout as CustomIdChanged, with the old and new serial numbers in Data.
        /// </summary>
        public static WcfEventLog SerialNumberChanged(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            string serialNumberWas,
            string serialNumberIs,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolSerialNumberChanged,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChange(serialNumberWas, serialNumberIs),
            };
            return log;
        }   


        /// <summary>
        /// The colour is stored as uppercase hexadecimal with no prefix or padding, so 16711680
        /// becomes FF0000 and 255 becomes FF. A negative value is written as its 32-bit two's
        /// complement, so -1 becomes FFFFFFFF.
        /// </summary>
        public static WcfEventLog ColorTagAdded(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int colorTag,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolColorTagAdded,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = colorTag.ToString("X"),
            };
            return log;
        }

        /// <summary>
        /// Records the removed colour in the same hexadecimal form as ColorTagAdded, so an added
        /// entry and its deleted entry carry the same Data text.
        /// </summary>
        public static WcfEventLog ColorTagDeleted(
            System.DateTime? eventTime,
            int employeeId,
            int toolId,
            int locationHomeId,
            int colorTagWas,
            int parentSourceId)
        {
            WcfEventLog log = new WcfEventLog
            {
                Action = LogActions.ToolColorTagDeleted,
                EventTime = eventTime ?? System.DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = colorTagWas.ToString("X"),
            };
            return log;
        }   
    }
}
