/*
 * Adapts the generic CameraController to calibration strip images. The constructor widens the
 * sensor window, and GetFinder runs a CalibrationStripFinder with the expected fid spacing. After
 * each finder result, SpecificImageProcessing keeps the fid searcher for an engineering overlay.
 * During a full calibration it also derives white balance gains from the strip and writes them
 * into the altered chip configuration. A fixed number of white balance passes must run down before
 * the controller reports itself valid.
 */
using System;
using System.Text;
using System.Windows.Input;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerCalibrationStripVM : CameraController
    {
        private const int WINDOW_COLUMN_EXPANSION = 432;
        private const int WHITE_BALANCE_ITERATIONS = 5;

        /// <summary>
        /// This is the expected fid spacing in pixels, passed to every CalibrationStripFinder this
        /// controller creates.
        /// </summary>
        private double mExpectedFidSpacing;
        private FidSearcher mFidSearcher;
        private CalibrationStripWhiteBalance mWhiteBalance;
        /// <summary>
        /// Remaining white balance passes. It starts at 5 for a full calibration and at 0
        /// otherwise, and decreases by one each time adjustments are allowed.
        /// </summary>
        protected int mWhiteBalanceIterations;

        /// <summary>
        /// A null column start or count widens the default window by the expansion on both sides,
        /// so a full calibration can find a strip that is not yet where the cameras expect it; a
        /// coarse exposure of 0 keeps the default shutter width. Only a full calibration runs the
        /// white balance passes.
        /// </summary>
        public CameraControllerCalibrationStripVM(CameraHW camera, double pixelSpacing, IDisplayManagerInfo info, bool fullCalibration, int coarseExposurePercent,
            int? rowStartImageSpace, int rowCount, int? columnStart, int? colCount) :
            base(camera,
                info,
                new CameraCalibrationData.CameraChipConfigData()
                {
                    ShutterWidth = coarseExposurePercent > 0 ? coarseExposurePercent : (int?)null,
                    RowSize = rowCount,
                    RowStartImageSpace = rowStartImageSpace,
                    ColumnStart = columnStart ?? mConfigDefaults.ColumnStart.Value - WINDOW_COLUMN_EXPANSION,
                    ColumnSize = colCount ?? mConfigDefaults.ColumnSize.Value + 2 * WINDOW_COLUMN_EXPANSION
                })
        {
            mExpectedFidSpacing = pixelSpacing;
            mWhiteBalanceIterations = fullCalibration ? WHITE_BALANCE_ITERATIONS : 0;

            LaunchFidSearchOvelayCommand = new ToolControlSystem.SimpleCommand()
            {
                CanExecuteDelegate = x => LaunchFidSearchOvelayCommandCanExecute(),
                ExecuteDelegate = x => LaunchFidSearchOvelayCommandExecute(),
            };

            // The button shows a circle glyph, is limited to engineering users, and launches the
            // fid search overlay.
            mButtonChoices.Add(new ToolControlGUI.Shared.SelectorLists.ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "⬤") as ToolControlSystem.Interfaces.IScreenObject, LaunchFidSearchOvelayCommand,
                engOnly: true, desc: GUIStrings.EngineeringData, help: GUIStrings.EngineeringData));
        }

        /*  Is Valid Override  */

        public override bool IsValid =>
            mWhiteBalanceIterations == 0 && base.IsValid;

        /*  Override Abstract Methods  */

        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            // GetFinder always returns a CalibrationStripFinder, which lets
            // SpecificImageProcessing cast the finder back to that type.
            return new CalibrationStripFinder(calImage, mExpectedFidSpacing);
        }

        /*  Command Wireups  */
        public ICommand LaunchFidSearchOvelayCommand { get; }

        /// <summary>
        /// Opens the fid search overlay only after an image has been processed, because
        /// mFidSearcher stays null until SpecificImageProcessing runs.
        /// </summary>
        private void LaunchFidSearchOvelayCommandExecute()
        {
            Log.Write("User input");

            // MAY INVOKE A HW STATE CHANGE, so put it in a task
            ThreadHelper.BackgroundTaskWithDisplayHandler(
                location: ConditionLocations.V53_FAC_CIM_OVT,
                info: mInfo,
                action: () =>
                {
                    if (!(mFidSearcher is null))
                    {
                        Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new FidSearcherVM(mFidSearcher, mInfo));
                    }
                });


        }

        private bool LaunchFidSearchOvelayCommandCanExecute()
        {
            return true;
        }

        /*  Override Virtual Methods  */

        protected override bool SpecificImageProcessing(IFinder finder, bool adjustmentsAllowed)
        {
            // The searcher is saved even when white balance is skipped, so the overlay can show
            // the latest search.
            mFidSearcher = ((CalibrationStripFinder)finder)?.FidSearcher;
            // The method stops when no passes remain or the base class's ValidFinder is null,
            // clearing the old white balance so SpecificLogInfo no longer reports it.
            if (mWhiteBalanceIterations == 0 || ValidFinder is null)
            {
                mWhiteBalance = null;
                return false;
            }

            mWhiteBalance = new CalibrationStripWhiteBalance((CalibrationStripFinder)finder);

            // Only a pass that allows adjustments consumes an iteration and rewrites the red, blue
            // and both green gains, each rounded and combined with 64 through a bitwise OR.
            if (adjustmentsAllowed)
            {
                mWhiteBalanceIterations--;
                mUserInstructionsOverride = $"{GUIStrings.WhiteBalance}: ({mWhiteBalanceIterations})";

                mAlteredConfigData.RedGain = ((int)Math.Round(mWhiteBalance.ColorGains.Red)) | 64;
                mAlteredConfigData.Green2Gain = ((int)Math.Round(mWhiteBalance.ColorGains.Green)) | 64;
                mAlteredConfigData.Green1Gain = ((int)Math.Round(mWhiteBalance.ColorGains.Green)) | 64;
                mAlteredConfigData.BlueGain = ((int)Math.Round(mWhiteBalance.ColorGains.Blue)) | 64;
            }

            // The return value reports whether the gains in mAlteredConfigData were changed during
            // this call.
            return adjustmentsAllowed;
        }

        /// <summary>
        /// This is empty unless the latest processed image produced a white balance.
        /// </summary>
        protected override string SpecificLogInfo()
        {
            StringBuilder logString = new StringBuilder();
            if (!(mWhiteBalance is null))
            {
                logString.Append($"mWhiteBalance: {mWhiteBalance.LogInfo()}");
            }
            return logString.ToString();
        }
    }
}
