using System;
using Common;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// A menu entry that needs a permission and opens a screen which reports back when it closes:
    /// the launcher is handed that report as its callback, and the close is logged.
    /// </summary>
    public class MenuItemWrappedAccess : IMenuButtonProvider
    {
        public string DisplayName { get; }
        public Permissions RequiredPermission { get; }
        public bool AlwaysEnabled => false;
        public Action Start { get; }
        public ConditionLocations Location { get; }
        public bool RunOnUiThread => false;
        public bool EnabledIfUserLoggedOut => false;

        public MenuItemWrappedAccess(IDeviceInfo info, string name, Permissions permission, ConditionLocations location, Action<Action<object>> launcher)
        {
            DisplayName = name;
            RequiredPermission = permission;
            Location = location;
            Start = () => launcher(result => Log.Write($"{name} closed: {result}"));
        }
    }
}
