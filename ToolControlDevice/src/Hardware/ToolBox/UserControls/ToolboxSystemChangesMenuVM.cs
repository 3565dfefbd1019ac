/*
 * Menu of toolbox system-change actions: foam file, drawer heights and service connection, each
 * gated by a permission. The menu publishes itself once all items are added. The foam and heights
 * items construct their target view model when pressed and keep no reference to it. The service
 * item is built by MenuItemWrappedAccess from a factory that takes a callback.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.Toolbox.Configuration;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxSystemChangesMenuVM : AbstractMenuVM
    {
        private readonly ToolboxHardware mToolboxHardware;

        public ToolboxSystemChangesMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.SystemChanges)
        {
            mToolboxHardware = toolboxHardware;

            // Requires SecureMaintenanceSettings; pressing it constructs ChangeDrawerFoamMenuVM.
            MainMenuItem loadFoamItem = new MainMenuItem($"{GUIStrings.Change}: {GUIStrings.FoamFile}",
                Permissions.SecureMaintenanceSettings, () =>
                {
                    new ChangeDrawerFoamMenuVM(info, mToolboxHardware);
                }, ConditionLocations.ToolboxCustomFoam);
            mMenuOptionsCollection.Add(loadFoamItem);

            // Same permission as the foam item; pressing it constructs ConfigurationManagerVM.
            MainMenuItem loadHeightsItem = new MainMenuItem($"{GUIStrings.Change}: {GUIStrings.DrawerHeights}",
                Permissions.SecureMaintenanceSettings, () =>
                {
                    new ConfigurationManagerVM(info, mToolboxHardware);
                }, ConditionLocations.ToolboxCustomDrawerHeights);
            mMenuOptionsCollection.Add(loadHeightsItem);

            // Requires FullServiceAccess; the wrapper passes its callback cb into the
            // JoinServiceOverlayVM it creates.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(info, $"{GUIStrings.Change}: {GUIStrings.ServiceConnection}",
                            Permissions.FullServiceAccess, ConditionLocations.ToggleServiceConnection,
                            (Action<object> cb) => new JoinServiceOverlayVM(info, info.Device.SerialNumber,null, cb, false)));

            // Published only after all three items are in the collection.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }
    }
}
