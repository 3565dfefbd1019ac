/*
 * Describes one menu button: its label, required permission, enabling rules, the action it starts,
 * and whether that action runs on the UI thread.
 */
using ToolControlSystem.Enums;
using System;

namespace ToolControlGUI.Shared
{
    public interface IMenuButtonProvider
    {
        string DisplayName { get; }
        Permissions RequiredPermission { get; }
        bool AlwaysEnabled { get; }
        Action Start { get; }
        ConditionLocations Location { get; }
        bool RunOnUiThread { get; }
        bool EnabledIfUserLoggedOut { get; }
    }
}
