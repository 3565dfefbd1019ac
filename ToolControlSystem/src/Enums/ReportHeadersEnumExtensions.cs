using System;

namespace ToolControlSystem.Enums
{
    public static class ReportHeadersEnumExtensions
    {
        /// <summary>
        /// The option and filter nodes of a report tree, which group the report but are no column.
        /// </summary>
        public static bool IsGroupByHeader(this ReportHeadersEnum header)
        {
            switch (header)
            {
                case ReportHeadersEnum.OPTIONS:
                case ReportHeadersEnum.OPTIONS_HISTORY:
                case ReportHeadersEnum.OPTION_LOCATION:
                case ReportHeadersEnum.OPTION_TOOL:
                case ReportHeadersEnum.TOOL_FILTER:
                case ReportHeadersEnum.ToolControlStateFakeHeader:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Dates without a time of day are shown without one.
        /// </summary>
        public static bool DisplayDateOnly(this ReportHeadersEnum header)
        {
            return header == ReportHeadersEnum.UserDefinedDate;
        }

        /// <summary>
        /// The columns whose few distinct values a grid can filter on.
        /// </summary>
        public static bool IsDataGridFilterable(this ReportHeadersEnum header)
        {
            switch (header)
            {
                case ReportHeadersEnum.Category:
                case ReportHeadersEnum.ProductCategory:
                case ReportHeadersEnum.Condition:
                case ReportHeadersEnum.ToolCondition:
                case ReportHeadersEnum.Status:
                case ReportHeadersEnum.StatusType:
                case ReportHeadersEnum.StatusTypeDisplayName:
                case ReportHeadersEnum.ToolStatus:
                case ReportHeadersEnum.MaintenanceType:
                case ReportHeadersEnum.MaintenanceTypeDisplayName:
                case ReportHeadersEnum.LogAction:
                case ReportHeadersEnum.LogActionDisplay:
                case ReportHeadersEnum.IssueBehaviorDisplay:
                case ReportHeadersEnum.WorkflowStepDisplayName:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The type of a column's values: times and dates, ids and counts, the typed user defined
        /// fields, and text for the rest.
        /// </summary>
        public static Type GetColumnDataType(this ReportHeadersEnum header)
        {
            switch (header)
            {
                case ReportHeadersEnum.IssuedTime:
                case ReportHeadersEnum.DeviceCompletionTime:
                case ReportHeadersEnum.EventCompletionUTC:
                case ReportHeadersEnum.STATE_DATETIME:
                case ReportHeadersEnum.UserDefinedDate:
                    return typeof(DateTime);
                case ReportHeadersEnum.ActionById:
                case ReportHeadersEnum.ChangedById:
                case ReportHeadersEnum.EmployeeId:
                case ReportHeadersEnum.IssuedById:
                case ReportHeadersEnum.RecipientId:
                case ReportHeadersEnum.ReturnedById:
                case ReportHeadersEnum.StationlocationId:
                case ReportHeadersEnum.ToolID:
                case ReportHeadersEnum.ToolProcessId_US:
                case ReportHeadersEnum.PersonalToolsID:
                case ReportHeadersEnum.ToolHomeLocationID:
                case ReportHeadersEnum.ToolStatusId:
                case ReportHeadersEnum.UserDefinedInt:
                    return typeof(int);
                case ReportHeadersEnum.UserDefinedDecimal:
                    return typeof(decimal);
                case ReportHeadersEnum.UserDefinedBool:
                case ReportHeadersEnum.BooleanDeleted:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }
    }
}
