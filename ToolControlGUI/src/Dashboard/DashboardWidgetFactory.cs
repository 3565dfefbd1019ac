/*
 * Turns a stored widget type into a live widget view model, and tells the editor whether adding a
 * widget of that type needs a configuration step first. A type handled by neither switch throws
 * NotImplementedException when reached; Undefined throws in the factory.
 */
using System;
using ToolControlOperations.EventLog;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Dashboard
{
    public static class DashboardWidgetFactory
    {
        /// <summary>
        /// The location override is passed to each widget unchanged, except for the device case
        /// below. configSetting is used only by the custom report widget, as its report id.
        /// </summary>
        public static AbstractDashboardWidget CustomWidgetFactory(DashboardWidgetTypes widgetType, IDisplayManagerInfo info, int? currentLocationIdOverride, int configSetting)
        {
            switch (widgetType)
            {
                case DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
                    return new DevicesWithIssuedToolsVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.DeviceStatusList:
                    return new DeviceStatusListVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
                    return new EmployeesWithIssuedToolsVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.RecentEvents:
                    return new RecentEventsWidgetVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.SystemStatus:
                    return new SystemStatusWidgetVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
                    return new WorkLocationsWithIssuedToolsVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.WorkLocationStatusList:
                    // On a device GUI with no override, the work location list is pinned to the
                    // root location instead of falling back to the display's current location.
                    if (!currentLocationIdOverride.HasValue && info.GuiType.IsDevice())
                    {
                        currentLocationIdOverride = EventLog.ROOT_LOCATION_ID;
                    }
                    return new WorkLocationStatusListVM(info, currentLocationIdOverride);

                case DashboardWidgetTypes.CustomReport:
                    return new CustomReportWidget(info, currentLocationIdOverride, configSetting);

                case DashboardWidgetTypes.DeviceToolStatus:
                    return new DeviceToolStatusWidgetVM(info, currentLocationIdOverride);

                default:
                    throw new NotImplementedException(widgetType.ToString());
            }
        }

        /// <summary>
        /// Extension on the widget type. CustomReport is the only type that returns true, and it is
        /// also the only factory case that takes the config setting. Undefined returns false here
        /// even though CustomWidgetFactory throws for it.
        /// </summary>
        public static bool NewWidgetRequiresConfiguration(this DashboardWidgetTypes widgetType)
        {
            // Similar to CustomWidgetFactory above, should have a case for every type,
            // returning true if a config window pops up whenever the user requests to add a new one of this type
            switch (widgetType)
            {
                case DashboardWidgetTypes.Undefined:
                case DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
                case DashboardWidgetTypes.DeviceStatusList:
                case DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
                case DashboardWidgetTypes.RecentEvents:
                case DashboardWidgetTypes.SystemStatus:
                case DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
                case DashboardWidgetTypes.WorkLocationStatusList:
                case DashboardWidgetTypes.DeviceToolStatus:
                    return false;

                case DashboardWidgetTypes.CustomReport:
                    return true;

                default:
                    throw new NotImplementedException($"{nameof(NewWidgetRequiresConfiguration)} not implemented for {widgetType}");
            }
        }
    }
}
