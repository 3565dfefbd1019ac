using ToolControlOperations.FileTransfer;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlDevice.OverlayControls;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Drawer picker for recalibrating one drawer. Every drawer up to the capped count is listed.
    /// </summary>
    public class SingleDrawerRecalSelectorMenuVM : AbstractDrawerSelectorMenuVM
    {
        public SingleDrawerRecalSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware)
            : base(info, toolboxHardware, $"{GUIStrings.ToolboxCalibration}: {GUIStrings.Full}", GUIStrings.NoneAvailable, ConditionLocations.SingleDrawerRecalibration)
        {   }

        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            // The calibration object is not kept; it is assumed to publish its own UI.
            var temp = new SingleDrawerCalibration(drawerNumber, mDeviceInfo, mToolboxHardware);
            // Because this was callback driven, the menu will linger unless we explicitly close it
            FinishCommand.Execute(null);
        }

        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            // Toolbox recalibration doesn't have any saved files like foam that we can check against, so just allow
            //  all drawers
            return true;
        }
    }
}
