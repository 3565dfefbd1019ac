/*
 * Enumerates four tag collision types: location, tool, master tool and tracking.
 */
namespace ToolControlSystem
{
    public enum TagCollisionTypes
    {
        Location,
        Tool,
        MasterTool,
        Tracking
    }
}
