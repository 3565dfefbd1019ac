/*
 * Provides a camera calibration test overlay that offers three buttons. Two send a system mode
 * change to the hardware layer, and the third opens a multi-camera view. The constructor builds
 * the buttons, exposes them through a grouped collection view, and then publishes the overlay
 * itself through the event manager so it is displayed.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.DisplayClasses;
using ToolControlDevice.Hardware.Commands;
using System.Windows.Data;
using ToolControlSystem.LocalizedText;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// The hardware layer passed in is the only source for mode commands, the camera set, and
    /// calibration data.
    /// </summary>
    public class CalibrationTestVM : AbstractStandardDeviceOverlayVM
    {

        /*  Private Fields  */

        private IToolboxHAL mHardwareLayer;

        /*  collections and their views  */

        protected ObservableCollection<ScreenObjectSelectorDisplay> mButtonChoices;
        public ICollectionView ButtonChoicesCollectionView { get; }

        /*  constructor  */

        public CalibrationTestVM(IDisplayManagerInfo info, IToolboxHAL boxHardware)
            : base("Camera Calibration Test", info)
        {
            mHardwareLayer = boxHardware;
            // Each button pairs a display name with a command whose CanExecute always returns
            // true, so all three buttons are always enabled.
            mButtonChoices = new ObservableCollection<ScreenObjectSelectorDisplay>
            {
                new ScreenObjectSelectorDisplay(
                    new NameId(-1, "Set Maintenance Unlock System Mode"),
                    new SimpleCommand
                    {   
                        CanExecuteDelegate = x=>true, 
                        ExecuteDelegate = x => SetSystemModeCommandExecute(SystemModes.MaintenanceUnlocked)
                    }
                ),
                new ScreenObjectSelectorDisplay(
                    new NameId(-1, "Set Suspend System Mode"),
                    new SimpleCommand
                    {   
                        CanExecuteDelegate = x=>true, 
                        ExecuteDelegate = x => SetSystemModeCommandExecute(SystemModes.Suspend)
                    }
                )
                ,
                new ScreenObjectSelectorDisplay(
                    new NameId(-1, "All Camera View"),
                    new SimpleCommand
                    {
                        CanExecuteDelegate = x=>true,
                        ExecuteDelegate = x => AllCameraViewCommandExecute()
                    }
                )
            };

            // The default view groups the buttons by their "Grouping" property for display.
            ButtonChoicesCollectionView = CollectionViewSource.GetDefaultView(mButtonChoices);
            var gd = new PropertyGroupDescription("Grouping");
            ButtonChoicesCollectionView.GroupDescriptions.Add(gd);

            // PUBLISH THIS OVERLAY
            info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        private void SetSystemModeCommandExecute(SystemModes mode)
        {
            // A null is passed as the second argument of the mode command, and the command goes
            // through the hardware layer's system mode interface.
            mHardwareLayer.SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(mode, null));
        }

        /// <summary>
        /// Builds one camera view per camera, pairing camera idx with calibration data entry idx.
        /// The camera set and the calibration data list must therefore share order and length, and
        /// each camera must be a CameraHW for the cast to succeed.
        /// </summary>
        private void AllCameraViewCommandExecute()
        {
            List<CameraCalibrationData> camCalData = mHardwareLayer.CameraCalibrationDataSet;
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new MultiCameraControllerVM(
                    mHardwareLayer.CameraSetInterface.Select(
                        (c, idx) => new CameraControllerCameraView((CameraHW)c, camCalData[idx], Info)).ToList<CameraController>(),
                    Info,
                    localizedTitle:"All Cameras"
                )
            );
        }

    }
}
