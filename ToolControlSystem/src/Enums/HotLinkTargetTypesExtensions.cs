namespace ToolControlSystem.Enums
{
    public static class HotLinkTargetTypesExtensions
    {
        /// <summary>
        /// True for the targets that are tabs (or tabs within tabs) of the main window; the others
        /// open an overlay or act in place.
        /// </summary>
        public static bool IsTabTarget(this HotLinkTargetTypes targetType)
        {
            switch (targetType)
            {
                case HotLinkTargetTypes.DashboardTab:
                case HotLinkTargetTypes.LocationsTab:
                case HotLinkTargetTypes.GroupsTab:
                case HotLinkTargetTypes.EmployeesTab:
                case HotLinkTargetTypes.ToolsTab:
                case HotLinkTargetTypes.ToolsTabMaintenanceSubTab:
                case HotLinkTargetTypes.HistoryTabForensics:
                case HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut:
                    return true;
                default:
                    return false;
            }
        }
    }
}
