/*
 * Camera view controller that lets the user pick a drawer while looking at a camera's image. It
 * adds a Clear selector with id 0 and one selector per toolbox drawer, and each selector's command
 * stores its own id as the active drawer. Every image then gets a CameraViewFinder built with the
 * camera's calibration data and whichever drawer is active at that moment.
 */
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerCameraView : CameraController
    {
        private CameraCalibrationData mCamCalData;
        public override bool IsValid => true;
        /// <summary>
        /// Stays -1 until a selector is pressed; Clear sets it to 0, and a drawer selector sets it
        /// to that drawer number from 1 to NumToolboxDrawers.
        /// </summary>
        private int mActiveDrawer = -1;
        public CameraControllerCameraView(CameraHW camera, CameraCalibrationData camCalData, IDisplayManagerInfo info)
            :base(camera, info, camCalData.CameraChipConfig, 0, null)
        {
            mCamCalData = camCalData;

            mButtonChoices.Add(new ScreenObjectSelectorDisplay(
                    new NameId(0, GUIStrings.Clear),
                    new SimpleCommand
                    {
                        CanExecuteDelegate = x => true,
                        ExecuteDelegate = x =>
                            mActiveDrawer = ((ScreenObjectSelectorDisplay)x).Id
                    },
                    content: GUIStrings.Drawer,
                    focusContent: GUIStrings.Clear,
                    hasName: true
                ));
            for(int drawerId = 1; drawerId <= camCalData.NumToolboxDrawers; drawerId++)
            {
                int id = drawerId;
                mButtonChoices.Add(new ScreenObjectSelectorDisplay(
                    new NameId(id, id.ToString()),
                    new SimpleCommand
                    {
                        CanExecuteDelegate = x => true,
                        ExecuteDelegate = x =>
                            mActiveDrawer = ((ScreenObjectSelectorDisplay)x).Id
                    },
                    content: GUIStrings.Drawer,
                    focusContent: $"{GUIStrings.Drawer} {id}",
                    hasName: true
                ));
            }
        }
        /// <summary>
        /// The drawer is read each time a finder is made, so a selection changed between images
        /// applies from the next image on.
        /// </summary>
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return new CameraViewFinder(calImage, mCamCalData, mActiveDrawer);
        }
    }
}
