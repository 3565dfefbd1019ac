/*
 * Walks the user through choosing a drawer layout and applying it to the toolbox hardware, as a
 * chain of overlays and callbacks. The constructor checks for a camera power controller and, if
 * one exists, publishes this VM as an overlay. Activate then publishes a selector that is seeded
 * with the first camera's current slot heights. A chosen layout is kept in mSelectedDrawerConfig,
 * the box is secured when the hardware layer supports it, and a Configurator runs inside an
 * initializer overlay. When that finishes the hardware is reinitialized and OnFinished returns
 * control; a null selection goes straight to OnFinished.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.CameraBoard;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    public class ConfigurationManagerVM : AbstractOverlayVM
    {
        ToolboxHardware mBoxHardware;
        IDeviceInfo mInfo;

        IEnumerable<int> mSelectedDrawerConfig;

        public ConfigurationManagerVM(IDeviceInfo info, ToolboxHardware boxHardware)
        {
            mInfo = info;
            mBoxHardware = boxHardware;

            // Without the camera power controller the user gets a message and this VM is never
            // published as an overlay.
            if(mBoxHardware?.HardwareLayer?.CameraPowerControllerInterface == null)
            {
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                    new MessageOverlayVM("*This function is not currently available because of a device hardware error.", mInfo));
                return;
            }

            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        public override void Activate()
        {
            ShowUserOptionSelect(); // starts the physical configuration script
        }

        void ShowUserCloseDrawersLogoutPrompt()
        {
        }

        void OnShowUserCloseDrawersLogoutPromptFinished()
        {
        }

        void ShowUserOptionSelect()
        {
            // Stays null when there is no calibration data, so the selector then receives no
            // current heights.
            List<int> currentHeights = null;
            if(mBoxHardware.HardwareLayer?.CameraCalibrationDataSet?.Count > 0)
            {
                // We assume all cameras have identical slot heights.
                currentHeights = mBoxHardware.HardwareLayer.CameraCalibrationDataSet[0].GetDrawerConfigSlotHeights();
            }
            mBoxHardware.Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new DrawerConfigurationSelectorVM(currentHeights, OnShowUserOptionSelectFinished, mBoxHardware.Info));
        }

        void OnShowUserOptionSelectFinished(IEnumerable<int> drawerConfig)
        {
            if(drawerConfig == null)
            {
                // User canceled, return to main menu
                OnFinished();
                return;
            }

            // Kept in a field because the secure step finishes through a callback that does not
            // carry the layout.
            mSelectedDrawerConfig = drawerConfig;
            SecureBox();
        }

        void SecureBox()
        {
            if (mBoxHardware.HardwareLayer.SupportsSetSystemMode)
            {
                // With retryForever set, configuration starts only once OnToolboxSecured is
                // called, and that method goes on whatever result code it receives.
                mBoxHardware.HardwareLayer.SetSystemModeManaged(
                    new ToolBoxSecureHelper(mInfo, SystemModes.ToolBoxSecuredRequest, OnToolboxSecured, retryForever: true));
            }
            else
            {
                Common.Log.Write("Hardware layer does not support attempt to secure toolbox, starting process");
                StartConfigurationProcess();
            }
        }

        void OnToolboxSecured(ConditionCodes result)
        {
            StartConfigurationProcess();
        }

        void StartConfigurationProcess()
        {
            var deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(mInfo.Device.SerialNumber);
            int numCameras = deviceInfo.NumCameras;
            // The camera count comes from the serial number; only 4 and 6 map to a camera system
            // configuration, and any other count throws before an overlay is shown.
            if (numCameras != 4 && numCameras != 6)
            {
                throw new NotSupportedException($"{numCameras} cameras not supported");
            }
            mBoxHardware.Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                 new ToolControlDevice.OverlayControls.HardwareInitializerOverlayVM(
                     new Configurator(mBoxHardware.HardwareLayer,
                     new ConfigurationSelectionData(numCameras == 4 ? CameraSystemConfigurations.FourCameraSystem : CameraSystemConfigurations.SixCameraSystem, mSelectedDrawerConfig)),
                     OnShowConfigurationProcessFinished, "*Setting Drawer Configuration"));
        }

        void OnShowConfigurationProcessFinished(ConditionInfo result)
        {
            // The hardware is reinitialized whatever the configuration result, and the menu is
            // reached only when that reinitialization completes.
            mBoxHardware.Initialize(OnShowReInitializeProcessFinished);
        }

        void ShowReInitializeProcess()
        {
        }

        void OnShowReInitializeProcessFinished(ConditionInfo result)
        {
            OnFinished(); // return to main menu
        }

        void RestoreSystem()
        {
        }

        void OnRestoreSystemFinished()
        {
        }


    }
}
