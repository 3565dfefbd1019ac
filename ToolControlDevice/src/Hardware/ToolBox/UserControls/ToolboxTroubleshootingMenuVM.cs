/*
 * Builds the troubleshooting overlay menu with four items in a fixed order: lock diagnostics, full
 * calibration, drawer retraining and single-drawer recalibration. Choosing an item constructs
 * another view model rather than running code here. The drawer retraining menu publishes itself
 * from its own constructor, so the new instance is not stored.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlDevice.Hardware.Toolbox.LockDiagnostics;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Troubleshooting menu. Retraining needs secure maintenance settings; the other items need
    /// only maintenance permission.
    /// </summary>
    public class ToolboxTroubleshootingMenuVM : AbstractMenuVM
    {
        private readonly ToolboxHardware mToolboxHardware;

        public ToolboxTroubleshootingMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.Troubleshooting)
        {
            mToolboxHardware = toolboxHardware;

            // Lock diagnostics is a wrapped access item that passes its callback to the
            // diagnostics view model, unlike the plain items below.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(info, $"{GUIStrings.Lock}: {GUIStrings.Diagnostics}",
                        Permissions.Maintenance, ConditionLocations.LockDiagnostics,
                        (Action<object> cb) => new LockDiagnosticsVM(info, mToolboxHardware, cb)));

            MainMenuItem fullCalibrationItem = new MainMenuItem($"{GUIStrings.ToolboxCalibration}: {GUIStrings.Full}",
                Permissions.Maintenance, () =>
                {
                    // The constructor parameter is used here, not the field; both refer to the
                    // same hardware.
                    new FullCalibration(Info, toolboxHardware);
                }, ConditionLocations.ToolboxFullRecalibrationMenu);
            mMenuOptionsCollection.Add(fullCalibrationItem);

            MainMenuItem drawerRetrainItem = new MainMenuItem($"{GUIStrings.RetrainDrawer}",
                Permissions.SecureMaintenanceSettings, () =>
                {
                    // Each selection builds a fresh drawer picker, so its list rechecks the foam
                    // image files on disk at that moment.
                    new DrawerRetrainSelectorMenuVM(info, mToolboxHardware);
                }, ConditionLocations.RetrainDrawerMenu);
            mMenuOptionsCollection.Add(drawerRetrainItem);

            MainMenuItem singleDrawerRecalItem = new MainMenuItem($"{GUIStrings.ToolboxCalibration}: {GUIStrings.SingleDrawer}", 
                Permissions.Maintenance, () =>
                {
                    new SingleDrawerRecalSelectorMenuVM(info, mToolboxHardware);
                }, ConditionLocations.SingleDrawerRecalibrationMenu);
            mMenuOptionsCollection.Add(singleDrawerRecalItem);

            // Published only after all items are added, so the overlay shows the complete list.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }
    }
}
