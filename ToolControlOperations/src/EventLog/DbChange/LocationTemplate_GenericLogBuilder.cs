/*
 * Builds the event-log records for linking a generic to a location template or unlinking it. It
 * also covers turning work orders on or off for a template. All four methods file the record under
 * the root location and store the template ID in DataIDIs under the LocationTemplates data type.
 * The template name and generic name are joined by EventLog.FormatDataFieldForNameWithLabel.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class LocationTemplate_GenericLogBuilder
    {
    /// <summary>
    /// The template name is passed as the first argument of FormatDataFieldForNameWithLabel and the
    /// generic name as the second. Swapping them changes the stored text.
    /// </summary>
    public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
    {
        return new WcfEventLog
        {
            Action = LogActions.GENERICASSOCIATED,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,

            ParentSourceID = EventLog.ROOT_LOCATION_ID,

            DataType = EventLogDataTypes.LocationTemplates,
            DataIDIs = locationTemplateId,

            Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName),

        };
    }
    /// <summary>
    /// Identical to Added except for the GENERICUNASSOCIATED action. The template ID still goes in
    /// DataIDIs, not DataIDWas.
    /// </summary>
    public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
    {
        return new WcfEventLog
        {
            Action = LogActions.GENERICUNASSOCIATED,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,

            ParentSourceID = EventLog.ROOT_LOCATION_ID,

            DataType = EventLogDataTypes.LocationTemplates,
            DataIDIs = locationTemplateId,

            Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName),

        };
    }
        /// <summary>
        /// Reuses the generic-association record shape, so the Data text names both the template
        /// and the generic. The template ID alone identifies the template in DataIDIs.
        /// </summary>
        public static WcfEventLog WorkOrderEnabled(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationTemplate_WorkOrder_Enabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName),

            };
        }
        /// <summary>
        /// Same fields as WorkOrderEnabled, and only the Action value marks the switch as turning
        /// work orders off.
        /// </summary>
        public static WcfEventLog WorkOrderDisabled(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
        {
            return new WcfEventLog
            {
                Action = LogActions.LocationTemplate_WorkOrder_Disabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName),

            };
    }

    }
}
