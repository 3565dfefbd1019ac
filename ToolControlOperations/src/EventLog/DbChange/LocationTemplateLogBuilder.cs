/*
 * Builds the event-log records for creating and deleting a location template. Both methods file
 * the record under EventLog.ROOT_LOCATION_ID rather than a specific location. The two records
 * share one shape and differ only in their Action value.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public static class LocationTemplateLogBuilder
    {

        /// <summary>
        /// The template name goes into Data as passed in, and the ID goes into DataIDIs under the
        /// LocationTemplates data type.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationTemplateId, string locationTemplateName)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationTemplateAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,
                Data = locationTemplateName,
            };
        }
        /// <summary>
        /// A deletion also stores the template's ID in DataIDIs rather than DataIDWas, and its name
        /// goes into Data without change. This keeps it queryable the same way as the matching
        /// Added record.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int locationTemplateId, string locationTemplateName)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationTemplateDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,
                Data = locationTemplateName,
            };
        }

    }
}
