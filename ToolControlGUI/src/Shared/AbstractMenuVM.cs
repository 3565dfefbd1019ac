/*
 * Defines menu entries and a base view model that runs a chosen entry's action through one shared
 * command. MainMenuItem carries a display name, an action, an error location and the flags that
 * decide whether it is enabled. AbstractMenuVM keeps the entries in mMenuOptionsCollection for
 * subclasses to fill; on selection it runs the action on the UI thread or in the background, with
 * the entry's location used for error display.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class MainMenuItem : IMenuButtonProvider
    {
        public string DisplayName { get; }

        public Permissions RequiredPermission { get; }

        public System.Action Start { get; }

        public bool AlwaysEnabled { get; }

        public bool RequiresElevation { get; }

        public ConditionLocations Location { get; }

        public bool RunOnUiThread { get; }

        public bool EnabledIfUserLoggedOut { get; }

        /// <summary>
        /// Chains to the second constructor with requiresElevation false, then overrides that
        /// constructor's AlwaysEnabled of true with bypassPermission. A permission item is
        /// therefore always enabled only when bypassing is requested.
        /// </summary>
        public MainMenuItem(string name, Permissions permission, System.Action startAction, ConditionLocations location, bool runOnUiThread = false, bool bypassPermission = false, bool enabledIfUserLoggedOut = false) 
            : this(name, startAction, location, runOnUiThread, false)
        {
            RequiredPermission = permission;
            AlwaysEnabled = bypassPermission;
            EnabledIfUserLoggedOut = enabledIfUserLoggedOut;
        }

        public MainMenuItem(string name, System.Action startAction, ConditionLocations location, bool runOnUiThread = false, bool requiresElevation = false)
        {
            Start = startAction;
            // Items built with this constructor alone carry no required permission and are always
            // enabled.
            AlwaysEnabled = true;
            RequiresElevation = requiresElevation;
            // Elevated items get one symbol character prefixed to their name as a visual marker.
            DisplayName = requiresElevation ? "\U0001F6E1" + name : name;
            Location = location;
            RunOnUiThread = runOnUiThread;
        }
    }

    public abstract class AbstractMenuVM : AbstractStandardDeviceOverlayVM
    {
        public ICommand MenuOptionSelectCommand { get; }
        protected List<IMenuButtonProvider> mMenuOptionsCollection;

        public IEnumerable<IMenuButtonProvider> MenuOptionsCollection => mMenuOptionsCollection;

        protected AbstractMenuVM(IDisplayManagerInfo info, string title)
            : base(title, info)
        {
            mMenuOptionsCollection = new List<IMenuButtonProvider>();
            MenuOptionSelectCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                          ConditionLocations.AbstractMenuVM_MenuOption, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => MenuOptionSelectCommandCanExecute((IMenuButtonProvider)x),
                ExecuteDelegate = x => MenuOptionSelectCommandExecute((IMenuButtonProvider)x)
            };
        }

        /// <summary>
        /// The base only honours AlwaysEnabled; permission and logged-out checks are left to
        /// overrides.
        /// </summary>
        protected virtual bool MenuOptionSelectCommandCanExecute(IMenuButtonProvider option)
        {
            return option.AlwaysEnabled;
        }

        protected virtual void MenuOptionSelectCommandExecute(IMenuButtonProvider option)
        {
            Log.Write($@"option: {option?.Location.ToString() ?? "null"}");
            // A null option, or one with no action, does nothing beyond the log line.
            if (option?.Start != null)
            {
                if (option.RunOnUiThread)
                {
                    ThreadHelper.LaunchOnUIThreadWithDisplayHandler(option.Location, Info, option.Start);
                }
                else
                {
                    ThreadHelper.BackgroundTaskWithDisplayHandler(option.Location, Info, option.Start);
                }
            }
        }
    }
}
