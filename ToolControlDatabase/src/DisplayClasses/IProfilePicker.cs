/*
 * Exposes a profile's display name and whether that profile may be edited.
 */
namespace ToolControlDatabase.DisplayClasses
{
    public interface IProfilePicker
    {
        bool IsEditable { get; }
        string DisplayName { get; }
    }
}
