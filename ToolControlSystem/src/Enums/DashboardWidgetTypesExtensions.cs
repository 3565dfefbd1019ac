namespace ToolControlSystem.Enums
{
    public static class DashboardWidgetTypesExtensions
    {
        /// <summary>
        /// A device's dashboard shows its own state, its recent events, work locations and reports.
        /// </summary>
        public static bool IsDeviceSupported(this DashboardWidgetTypes widgetType)
        {
            switch (widgetType)
            {
                case DashboardWidgetTypes.SystemStatus:
                case DashboardWidgetTypes.WorkLocationStatusList:
                case DashboardWidgetTypes.RecentEvents:
                case DashboardWidgetTypes.CustomReport:
                case DashboardWidgetTypes.DeviceToolStatus:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The admin client's dashboard offers the widgets its widget factory makes, but the
        /// device's own tool status.
        /// </summary>
        public static bool IsAdminSupported(this DashboardWidgetTypes widgetType)
        {
            switch (widgetType)
            {
                case DashboardWidgetTypes.SystemStatus:
                case DashboardWidgetTypes.DeviceStatusList:
                case DashboardWidgetTypes.WorkLocationStatusList:
                case DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
                case DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
                case DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
                case DashboardWidgetTypes.RecentEvents:
                case DashboardWidgetTypes.CustomReport:
                    return true;
                default:
                    return false;
            }
        }
    }
}
