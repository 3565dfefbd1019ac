/*
 * Drawer menu for retraining that lists only drawers with a trained drawer image file on disk for
 * this device's serial number. Picking a drawer opens DrawerRetrainOptionsSelectVM, and its result
 * returns to OnModeSelectedCallback. That callback publishes a foam training overlay, either for
 * full camera training or with a pocket signature request built from the chosen flags, and then
 * closes this menu.
 */
using System;
using System.IO;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlDevice.OverlayControls;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class DrawerRetrainSelectorMenuVM : AbstractDrawerSelectorMenuVM
    {
        /// <summary>
        /// Bit values, so options can be combined with |; None (0) means the user cancelled.
        /// </summary>
        [Flags]
        public enum DrawerRetrainModes
        {
            None = 0,
            Absent = 2,
            Present = 4,
            TrainingImage = 8,
            Cameras = 16,
        }

        public DrawerRetrainSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware)
            : base(info, toolboxHardware, GUIStrings.RetrainDrawer, GUIStrings.NoneAvailable, ConditionLocations.RetrainDrawer)
        {   }

        private void OnModeSelectedCallback(DrawerRetrainModes selectedMode, int drawerNumber)
        {
            Common.Log.Write("User input");

            // On cancel the method returns before FinishCommand, so this menu stays open for
            // another choice.
            if (selectedMode == DrawerRetrainModes.None)
            {
                Common.Log.Write("No selected mode, cancelling");
                return;
            }

            Common.Log.Write($"Launching training mode, drawer {drawerNumber} mode {selectedMode}");

            // Cameras is checked first, and when it is set the other flags are not consulted.
            if (selectedMode.HasFlag(DrawerRetrainModes.Cameras))
            {
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                    new DrawerFoamTrainingOverlayVM(drawerNumber, false, mToolboxHardware.HardwareLayer, mDeviceInfo));
            }
            else
            { 
                // For example, Absent | Present (6) gives TrainAbsents true, NumPresentsToTrain 3
                // and CaptureTrainingImage false.
                var request = new SignatureTrainerBGW.PocketSignatureTrainingRequest
                {
                    IsFullDrawer = true,
                    DrawerNumber = drawerNumber,
                    CaptureTrainingImage = selectedMode.HasFlag(DrawerRetrainModes.TrainingImage),
                    TrainAbsents = selectedMode.HasFlag(DrawerRetrainModes.Absent),
                    NumPresentsToTrain = selectedMode.HasFlag(DrawerRetrainModes.Present) ? 3 : 0,
                    RequestedSignatures = null
                };
                var dlg = new DrawerFoamTrainingOverlayVM(request, mToolboxHardware.HardwareLayer, mDeviceInfo);
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(dlg);
            }
            // Because this was callback driven, the menu will linger unless we explicitly close it
            FinishCommand.Execute(null);
        }

        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            // The options overlay publishes itself, so no reference is kept; its result arrives in
            // OnModeSelectedCallback.
            new DrawerRetrainOptionsSelectVM(drawerNumber, mDeviceInfo, OnModeSelectedCallback);
        }

        /// <summary>
        /// Runs inside the base constructor, which is why it reads mDeviceInfo, a field the base
        /// assigns before building the list.
        /// </summary>
        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            var request = new WcfFileTransferRequest
            {
                Type = FileTypes.TrainedDrawerImage,
                TypeIndex = drawerNumber,
                SerialNumber = mDeviceInfo.Device.SerialNumber
            };

            var foamLocator = new FileTypesLocator(request, null, false);
            // A drawer is listed only if its trained image file, located by file type, drawer
            // index and serial number, exists.
            return File.Exists(foamLocator.FullPath);
        }
    }
}
