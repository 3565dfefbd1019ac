/*
 * Four plain members numbered 0 to 3 in order; AdminDashboard, as 0, is the default.
 */
namespace ToolControlSystem.Enums
{
    public enum CustomizationTypes
    {
        AdminDashboard,
        ToolCribDashboard,
        ToolDisplay,
        PortalDashboard,
    }
}
