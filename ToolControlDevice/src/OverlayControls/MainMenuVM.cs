/*
 * Builds the main menu overlay. Inventory, audit, IT menu, volume and about entries are always
 * added, and system-changes and troubleshooting entries are added only when their providers are
 * non-null. The constructor ends by publishing the menu as an overlay request, so constructing it
 * is enough to request its display. Power-down opens a two-button dialog whose buttons are the
 * shutdown and restart commands, and each of those publishes a shutdown request of the matching
 * type.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls
{
    public class MainMenuVM : AbstractMenuVM
    {
        /// <summary>
        /// The two provider actions run when their entries are selected. Passing null leaves the
        /// entry out instead of adding a disabled one.
        /// </summary>
        public MainMenuVM(IMediator info, System.Action systemChangesMenuProvider, System.Action troubleshootingMenuProvider)
        : base(info, ToolControlSystem.LocalizedText.GUIStrings.MainMenu)
        {
            //Show Inventory
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.Inventory,
                () =>
                {
                    // Opens the inventory with no pre-activation filter.
                    info.HardwareLayer.ToolListManager.ShowInventoryCommand.Execute(ToolControlGUI.Tools.Filters.FilterInventoryPreActivateModes.NoFilter);
                }, ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_Inventory_Button)
                );

            //Start Audit
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.Audit, Permissions.Audit,
                () => LaunchAudit(info), ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_Audit_Button)
                );

            //IT Menu
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.ITMenu,
                    () => new ITControlsMenuVM(info),
                    ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_ITMenu_Button));

            //System Changes
            if (systemChangesMenuProvider != null)
            {
                // The provider action is used directly as the entry's command.
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.SystemChanges, 
                    systemChangesMenuProvider,
                    ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_SystemChanges_Button));
            }

            //Troubleshooting
            if (troubleshootingMenuProvider != null)
            {
                mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.Troubleshooting,
                    troubleshootingMenuProvider,
                    ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_Troubleshooting_Button));
            }

            //Volume adjust
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.Volume, 
                Permissions.Generic,
                () =>
                {
                    // The created view model is not stored; nothing in this menu keeps a reference
                    // to it.
                    new VolumeAdjustVM(Info);
                }, ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_Volume_Button));

            //Launch About Dialog
            mMenuOptionsCollection.Add(new MainMenuItem(ToolControlSystem.LocalizedText.GUIStrings.About,
                    () => new AboutOverlayVM(info),
                    ToolControlSystem.Enums.ConditionLocations.GUI_MainMenu_About_Button));

            // Power-down is always enabled, because PowerDownCommandCanExecute returns true.
            PowerDownCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => PowerDownCommandCanExecute(),
                ExecuteDelegate = x => PowerDownCommandExecute()
            };

            // Shutdown and restart must be assigned before PowerDownCommandExecute runs, because
            // that method passes these instances into the dialog.
            ShutdownCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ShutdownCommandExecute()
            };

            RestartCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => RestartCommandExecute()
            };

            // Every entry and command is set up before this line, so the published overlay is
            // complete. Each construction publishes a new overlay.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        #region Commands

        public ICommand PowerDownCommand { get; }

        public ICommand ShutdownCommand { get; }

        public ICommand RestartCommand { get; }

        private bool PowerDownCommandCanExecute()
        {
            return true;
        }

        private void PowerDownCommandExecute()
        {
            Log.Write("User input");

            // Each choice pairs a numbered label with the command it runs when picked.
            var selectObjects = new List<ScreenObjectSelectorDisplay>
            {
                new ScreenObjectSelectorDisplay(new NameId(0, ToolControlSystem.LocalizedText.GUIStrings.Shutdown), ShutdownCommand),
                new ScreenObjectSelectorDisplay(new NameId(1, ToolControlSystem.LocalizedText.GUIStrings.Restart), RestartCommand)
            };

            // The dialog is published with an empty title.
            Info.EventManager.GetEvent<OverlayRequestEvent>()
                .Publish(new DialogMultiButtonVM(Info, string.Empty, selectObjects));
        }

        private void ShutdownCommandExecute()
        {
            // The reason string travels with the request to identify where it came from.
            Info.EventManager.GetEvent<ShutdownRequestEvent>()
                .Publish(new ShutdownRequestInfo(ToolControlSystem.Enums.ShutdownTypes.Power_Off, "Main Menu Shutdown Command"));
        }

        private void RestartCommandExecute()
        {
            Info.EventManager.GetEvent<ShutdownRequestEvent>()
                .Publish(new ShutdownRequestInfo(ToolControlSystem.Enums.ShutdownTypes.Restart, "Main Menu Restart Command"));
        }

        /// <summary>
        /// Runs for the Audit entry. It is the only entry registered with Permissions.Audit; volume
        /// uses Permissions.Generic and the rest pass no permission.
        /// </summary>
        private void LaunchAudit(IMediator info)
        {
            info.HardwareLayer.StartAudit();
        }

        #endregion
    }
}
