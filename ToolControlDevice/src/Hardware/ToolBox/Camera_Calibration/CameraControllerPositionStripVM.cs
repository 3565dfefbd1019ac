/*
 * A camera controller that opens a widened capture window around a position strip, creates
 * PositionStripFinder instances for the captured images, and keeps the fid searcher from the
 * latest processed finder. An engineering-only button then shows that searcher in an overlay,
 * running the request on a background task.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerPositionStripVM : CameraController
    {
        private const int STARTING_EXPOSURE = 80;
        private const int WINDOW_COLUMN_EXPANSION = 288;

        private double mExpectedFidSpacing;
        private FidSearcher mFidSearcher;

        public CameraControllerPositionStripVM(CameraHW camera,
            double expectedFidSpacing,
            IDisplayManagerInfo info,
            int minimumExposure = 0,
            int? rowStart = null,
            int? rowSize = null) : 
            base(camera,
                info,
                new CameraChipConfigData() { ShutterWidth = STARTING_EXPOSURE, 
                    RowSize = rowSize,
                    RowStartImageSpace = rowStart,
                    ColumnStart = GetColumnStart(camera.CameraId),
                    ColumnSize = WINDOW_COLUMN_EXPANSION + 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value / 8.0) },
                minimumExposure)
        {
            mExpectedFidSpacing = expectedFidSpacing;

            
            LaunchFidSearchOvelayCommand = new SimpleCommand()
            {
                CanExecuteDelegate = x => LaunchFidSearchOvelayCommandCanExecute(),
                ExecuteDelegate = x => LaunchFidSearchOvelayCommandExecute(),
            };

            // Engineering-only button that opens the fid search overlay.
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "⬤") as IScreenObject, LaunchFidSearchOvelayCommand, 
                engOnly: true, desc: ToolControlSystem.LocalizedText.GUIStrings.EngineeringData, help: ToolControlSystem.LocalizedText.GUIStrings.EngineeringData));
        }

        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return new PositionStripFinder(calImage, mExpectedFidSpacing);
        }

        /// <summary>
        /// Camera 1 starts 288 columns left of the default start, so its window covers the left
        /// half of the default plus 288 more to the left. Any other camera starts at the middle,
        /// covering the right half plus 288 beyond it.
        /// </summary>
        private static int GetColumnStart(int cameraId)
        {
            if (cameraId == 1)
            {
                return mConfigDefaults.ColumnStart.Value - WINDOW_COLUMN_EXPANSION;
            }
            else
            {
                return mConfigDefaults.ColumnStart.Value + 4 * (int) Math.Round(mConfigDefaults.ColumnSize.Value / 8.0);
            }    
        }
        
        public System.Windows.Input.ICommand LaunchFidSearchOvelayCommand { get; }

        private void LaunchFidSearchOvelayCommandExecute()
        {
            Common.Log.Write("User input");

            // The overlay is published only if an image has already been processed and produced a
            // searcher; otherwise nothing is shown.
            ThreadHelper.BackgroundTaskWithDisplayHandler(
                ToolControlSystem.Enums.ConditionLocations.CameraCalibrationEdit, 
                mInfo, 
                () => {
                    if (mFidSearcher != null)
                    {
                        Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new FidSearcherVM(mFidSearcher, mInfo));
                    }
                });
        }

        private bool LaunchFidSearchOvelayCommandCanExecute()
        {
            return true;
        }

        protected override bool SpecificImageProcessing(IFinder finder, bool adjustmentsAllowed)
        {
            // The cast throws if the finder is not a PositionStripFinder; a null finder leaves the
            // searcher null.
            mFidSearcher = ((PositionStripFinder)finder)?.FidSearcher;

            // Returns false in every case.
            return false;
        }
    }
}
