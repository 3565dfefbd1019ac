using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls
{
    public interface IMenuButtonProvider
    {
        string DisplayName { get; }
        Permissions RequiredPermission { get; }
        bool AlwaysEnabled { get; }
        Action Start { get; }
        ConditionLocations Location { get; }
        bool RunOnBackground { get; }
    }
}
