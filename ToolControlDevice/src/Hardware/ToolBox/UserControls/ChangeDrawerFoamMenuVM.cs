/*
 * Drawer-selection menu that only lists drawers for which a FoamFileNew file exists for this
 * device's serial number. Choosing a drawer opens the foam training overlay for it and then
 * finishes the menu.
 */
using System;

using static Common.ExtensionMethods;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources.Converters;
using ToolControlOperations.FileTransfer;
using ToolControlDevice.OverlayControls;

using LegacyClasses = MigrationLegacy.LegacyClasses;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ChangeDrawerFoamMenuVM : AbstractDrawerSelectorMenuVM
    {
        public ChangeDrawerFoamMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware)
            : base(info, toolboxHardware, "*Change Drawer Foam", "*No new foam files detected", ConditionLocations.FoamFile)
        {
        }

        /// <summary>
        /// Publishes the overlay before executing FinishCommand, so the overlay request goes out
        /// before the menu closes.
        /// </summary>
        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new DrawerFoamTrainingOverlayVM(drawerNumber, true, mToolboxHardware.HardwareLayer, mDeviceInfo));
            FinishCommand.Execute(null);
        }

        /// <summary>
        /// A drawer is selectable only when its FoamFileNew file exists; LegacyTrainingImporter
        /// leaves such a file after a failed drawer import.
        /// </summary>
        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            FileTypesLocator locatorAdjusted = new FileTypesLocator(new ToolControlSystem.Wcf.WcfFileTransferRequest(){Type = FileTypes.FoamFileNew, TypeIndex = drawerNumber,
                SerialNumber = mDeviceInfo.Device.SerialNumber}, null, false);
            return System.IO.File.Exists(locatorAdjusted.FullPath);
        }
    }
}
