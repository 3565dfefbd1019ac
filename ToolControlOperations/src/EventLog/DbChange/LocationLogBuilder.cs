/*
 * Builds the event-log records for changes to a location or its device. Every method is a
 * stateless factory that returns a new WcfEventLog. Each one places the changed location in
 * LocationSourceID and that location's parent in ParentSourceID. When no event time is given, each
 * method stamps the current UTC time. Text changes pass their old and new values to
 * EventLog.FormatDataFieldForChange. Template changes also carry both template IDs, and parent
 * changes name the other location in the destination fields.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public static class LocationLogBuilder
    {
        /// <summary>
        /// Only the action, time, acting employee and the two location IDs are set; Data is left at
        /// its default.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Same shape as Added and Reactivated, differing only in the Action value.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }
        /// <summary>
        /// Same shape as Deactivated under LocationReactivated, so a log reader tells the two apart
        /// only by Action.
        /// </summary>
        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }
        /// <summary>
        /// The device's serial number is stored as-is in Data. Note that parentLocationId comes
        /// after serialNumber, unlike the plain location methods, where it follows locationId.
        /// </summary>
        public static WcfEventLog DeviceAdded(DateTime? eventTime, int employeeId, int locationId, string serialNumber, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = serialNumber,
            };
        }
        /// <summary>
        /// Same shape as DeviceAdded under DeviceDeactivated, with the serial number in Data.
        /// </summary>
        public static WcfEventLog DeviceDeactivated(DateTime? eventTime, int employeeId, int locationId, string serialNumber, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = serialNumber,
            };
        }
        /// <summary>
        /// Same shape as DeviceDeactivated under DeviceReactivated.
        /// </summary>
        public static WcfEventLog DeviceReactivated(DateTime? eventTime, int employeeId, int locationId, string serialNumber, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = serialNumber,
            };
        }
        /// <summary>
        /// This method takes no employee, so EmployeeId is never assigned here and keeps whatever
        /// default WcfEventLog gives it. The old and new version strings go through
        /// FormatDataFieldForChange in was-then-is order.
        /// </summary>
        public static WcfEventLog DeviceSoftwareVersionChanged(DateTime? eventTime, int locationId, string versionWas, string versionIs, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceSoftwareVersionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(versionWas, versionIs)
            };
        }
        /// <summary>
        /// Data is the text that the TypeConverter registered for LocationTypes produces for the
        /// given value. The converter is passed the caller thread's current UI culture. The
        /// previous type is not recorded.
        /// </summary>
        public static WcfEventLog LocationTypeSet(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, LocationTypes type)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationTypeSet,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = TypeDescriptor.GetConverter(typeof(LocationTypes)).ConvertToString(null, CultureInfo.CurrentUICulture, type),
            };
        }
        /// <summary>
        /// The old and new custom IDs are combined by FormatDataFieldForChange, with the old value
        /// passed first.
        /// </summary>
        public static WcfEventLog CustomIdChanged(DateTime? eventTime, int employeeId, int locationId, string customIdWas, string customIdIs, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationCustomIDChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(customIdWas, customIdIs),
            };
        }
        /// <summary>
        /// The old and new names are combined in was-then-is order, the same way as the custom ID
        /// and notes methods.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int locationId, string nameWas, string nameIs, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs),
            };
        }
        /// <summary>
        /// The notes are passed whole to FormatDataFieldForChange, and this method neither trims
        /// nor shortens them.
        /// </summary>
        public static WcfEventLog NotesChanged(DateTime? eventTime, int employeeId, int locationId, string notesWas, string notesIs, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationNotesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(notesWas, notesIs),
            };
        }

        /// <summary>
        /// Both template IDs are nullable so that a location can move to or from having no
        /// template. They are stored in DataIDWas and DataIDIs, tagged with the LocationTemplates
        /// data type, while the readable names go into Data.
        /// </summary>
        public static WcfEventLog TemplateChanged(DateTime? eventTime, int employeeId, int locationId, int? templateWas, int? templateIs, string templateNameWas, string templateNameIs, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationTemplateChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDWas = templateWas,
                DataIDIs = templateIs,
                Data = EventLog.FormatDataFieldForChange(templateNameWas, templateNameIs),
            };
        }
        /// <summary>
        /// The new parent ID is written to both LocationDestID and ParentDestID. parentLocationId
        /// describes the changed location's own parent for ParentSourceID, not the parent being
        /// added.
        /// </summary>
        public static WcfEventLog ParentAdded(DateTime? eventTime, int employeeId, int locationId, int parentIs, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ParentAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                LocationDestID = parentIs,

                ParentDestID = parentIs,
            };
        }
        /// <summary>
        /// Mirrors ParentAdded: the removed parent goes into both destination fields, and
        /// parentLocationId still fills ParentSourceID.
        /// </summary>
        public static WcfEventLog ParentRemoved(DateTime? eventTime, int employeeId, int locationId, int parentWas, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ParentRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                LocationDestID = parentWas,

                ParentDestID = parentWas,
            };
        }
        /// <summary>
        /// Carries only the location and its parent; nothing about the removed configuration goes
        /// into Data.
        /// </summary>
        public static WcfEventLog ConfigRemoved(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ConfigRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }
    }
}
