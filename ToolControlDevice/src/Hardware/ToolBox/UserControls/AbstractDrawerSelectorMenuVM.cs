/*
 * Builds a menu with one button per toolbox drawer and shows it as an overlay. The drawer count
 * comes from the first camera calibration data set and is capped at 14. Drawers are numbered from
 * 1, and each one is offered to the abstract DrawerSelectFilter. A drawer that passes gets a
 * button whose action calls the abstract ButtonLaunchMethod with its number. If no drawer passes,
 * a single placeholder button that does nothing is added. If the hardware cannot set the system
 * mode, an error overlay is shown instead and the menu is neither built nor published.
 */
using System;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.Toolbox.LockDiagnostics;
using ToolControlGUI.Shared;
using ToolControlOperations.FileTransfer;
using ToolControlDevice.OverlayControls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public abstract class AbstractDrawerSelectorMenuVM : AbstractMenuVM
    {
        protected readonly string NoItemsMessage;

        protected ToolboxHardware mToolboxHardware;

        /// <summary>
        /// Set before the drawer list is built, so DrawerSelectFilter can read it.
        /// </summary>
        protected readonly IDeviceInfo mDeviceInfo;

        /// <summary>
        /// Called from the base constructor, before any derived constructor body runs, so overrides
        /// can rely only on fields assigned here, such as mDeviceInfo.
        /// </summary>
        protected abstract bool DrawerSelectFilter(int drawerNumber);

        /// <summary>
        /// Receives the 1-based drawer number of the button the user pressed.
        /// </summary>
        protected abstract void ButtonLaunchMethod(int drawerNumber);

        protected AbstractDrawerSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware, string titleString, string noItemsMessage, ConditionLocations buttonLocation)
            : base(info, titleString)
        {
            mToolboxHardware = toolboxHardware;
            mDeviceInfo = info;
            NoItemsMessage = noItemsMessage;

            // Prevent entry if hardware doesn't support setting the system mode
            if (mToolboxHardware.HardwareLayer.SupportsSetSystemMode == false)
            {
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(GUIStrings.HardwareErrorPreventsAccess, Info));
                // Returning here leaves the menu empty and never publishes it.
                return;
            }

            var numDrawers = (int)mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[0].NumToolboxDrawers;

            // Limit possible drawers to support weirdly corrupt calibration data
            numDrawers = Math.Min(numDrawers, 14);

            // A calibration count of 4 gives "Drawer 1" to "Drawer 4", less any drawers the filter
            // rejects.
            for (int index = 1; index <= numDrawers; ++index)
            {
                // A for-loop variable is shared across iterations, so without this copy every
                // button would launch with numDrawers + 1.
                int closureCopy = index;
                if (!DrawerSelectFilter(closureCopy))
                {
                    continue;
                }

                mMenuOptionsCollection.Add(
                    new MainMenuItem(
                        $"{GUIStrings.Drawer} {closureCopy}",
                        () => ButtonLaunchMethod(closureCopy), buttonLocation, 
                        false, false));
            }

            // Add a single item if there were no matching options to avoid an unhelpfully-blank menu
            if (mMenuOptionsCollection.Count == 0)
            {
                mMenuOptionsCollection.Add(
                    new MainMenuItem(NoItemsMessage,
                    () => { }, buttonLocation,
                    false, false));
            }
            // Reached only when setup has finished, because the early return above skips it.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }
    }
}
