/*
 * Runs a cal strip calibration for one drawer and writes the results to every camera. The base
 * worker runs the camera tasks and gets each camera's controller from GetCameraController;
 * OnTaskDone stores each task's finders as the left or right strip, and TasksCompleted builds a
 * CalibrationStripAnalyzer from both strips plus the starting calibration data. It then queues one
 * command queue per camera. Full calibration also sends chip config, burns the window data and
 * sends dewarp averages, while both modes send drawer data and canvas offsets.
 * OnCameraCommandsFinished finishes the worker on success or passes the failure to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripWorker : AbstractCalibrationWorker
    {
        /// <summary>The drawer Id matched to the BurnCameraWindowDataCommand command.</summary>
        private int mDrawerId;
        /// <summary>
        /// Chooses between full calibration, where column starts and dewarp are computed anew, and
        /// the lighter pass that starts from the stored column starts and dewarp.
        /// </summary>
        private bool mFullCalibration;

        private List<CalibrationStripFinder> CalibrationStripLeft, CalibrationStripRight;

        /// <summary>
        /// Coarse exposure per camera, indexed by CameraId - 1; when none is given it is all zeros,
        /// sized from the first calibration data set's camera count. TasksCompleted overwrites each
        /// entry with that camera's measured shutter width.
        /// </summary>
        private int[] mLastExposures;
        protected override string mTitle => GUIStrings.CalibrationStrip;

        public CalibrationStripWorker(int drawerId, IDisplayManagerInfo info, IToolboxHAL hardware, bool fullCalibration = false, int[] lastExposures = null, bool logStartingInfo = true)
            : base(new List<int> { drawerId }, info, hardware, logStartingInfo)
        {
            mDrawerId = drawerId;
            mFullCalibration = fullCalibration;
            mLastExposures = lastExposures ?? new int[hardware.CameraCalibrationDataSet[0].NumSystemCameras];

            // Checked after the base constructor has run, so a bad drawer id still throws but only
            // after base setup.
            if (fullCalibration && drawerId != 1)
                throw new ArgumentException("Full calibration possible only on drawer 1!!!");
        }

        /// <summary>
        /// Both modes read 288 rows from the stored image-space row start at the drawer's
        /// approximate pixel spacing. Full calibration passes null column start and count, so the
        /// controller is not held to the stored window; the other mode keeps the stored ColumnStart
        /// with 1280 columns.
        /// </summary>
        protected override CameraController GetCameraController(int idx, CameraHW camera, int drawerPosition)
        {
            var pixelSpacing = CalibrationConstants.Fid.GetApproximatePixelSpacing(drawerPosition);
            var firstRowInImage = mStartingCameraCalibrationData[camera.CameraId -1 ].CameraChipConfig.RowStartImageSpace;
            // The user should take care that there is not an overly bright object in camera view when calibrating.
            // This will extend the number of rows that must be read out from the camera.
            if (mFullCalibration)
                return new CameraControllerCalibrationStripVM(
                    camera: camera,                                         // camera
                    pixelSpacing: pixelSpacing,                             // pixelSpacing
                    info: mInfo,                                            // info
                    fullCalibration: true,                                  // fullCalibration
                    coarseExposurePercent: mLastExposures[camera.CameraId-1],
                    rowStartImageSpace: firstRowInImage,                    // rowStartImageSpace, accommodate window modality
                    rowCount: 288,                                          // rowCount
                    columnStart: null,                                      // originalCol
                    colCount: null);                                        // usualColCount
            else
            {
                var columnStart = mStartingCameraCalibrationData[camera.CameraId - 1].CameraChipConfig.ColumnStart;
                return new CameraControllerCalibrationStripVM(
                    camera: camera,                                         // camera
                    pixelSpacing: pixelSpacing,                             // pixelSpacing
                    info: mInfo,                                            // info
                    fullCalibration: false,                                 // fullCalibration
                    coarseExposurePercent: mLastExposures[camera.CameraId-1],
                    rowStartImageSpace: firstRowInImage,                    // rowStartImageSpace, accommodate window modality
                    rowCount: 288,                                          // rowCount
                    columnStart: columnStart,                               // originalCol
                    colCount: 1280);                                        // usualColCount
            }
        }

        /// <summary>
        /// Each finder must be a CalibrationStripFinder or the cast throws. A later task for the
        /// same side replaces that side's list rather than adding to it.
        /// </summary>
        protected override void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders)
        {
            var segment = finders
                .Select(f => (CalibrationStripFinder)f)
                .ToList();

            if (task.IsRightStrip)
                CalibrationStripRight = segment;
            else
                CalibrationStripLeft = segment;
        }

        /// <summary>Hold the overall calculations for the full calibration.</summary>
        public CalibrationStripAnalyzer CalStripAnalyzer { get; private set; }

        protected override void TasksCompleted()
        {
            // One row start per camera in starting-data order; .Value throws if any camera has no
            // RowStartImageSpace.
            int[] yAtPatternIndex0 = mStartingCameraCalibrationData
                .Select(d => d.CameraChipConfig.RowStartImageSpace.Value)
                .ToArray();
            // The dot location is read from the first camera's data for this drawer only.
            int dotLocation = mStartingCameraCalibrationData[0].DrawerCalData[mDrawerId - 1].DotLocationOffset;

            if (mFullCalibration)
                CalStripAnalyzer = new CalibrationStripAnalyzer(
                    yAtPatternIndex0,
                    dotLocation,
                    CalibrationStripLeft,
                    CalibrationStripRight
                    );
            else
            {
                // The partial pass hands the analyzer the stored column starts and starting
                // dewarp, which it takes as the pattern index 0 positions instead of finding them.
                int[] xPatternIndex0 = mStartingCameraCalibrationData
                    .Select(d => d.CameraChipConfig.ColumnStart.Value)
                    .ToArray();
                CalStripAnalyzer = new CalibrationStripAnalyzer(
                    yAtPatternIndex0, dotLocation,
                    mStartingDewarpCorrected,
                    xPatternIndex0,
                    CalibrationStripLeft,
                    CalibrationStripRight);
            }
            // One Offsets entry per drawer, taken from camera 0's data. Only this drawer's entry
            // is overwritten with the analyzer's CanvasOffsets, so the list sent to each camera
            // carries the new values for this drawer and the stored values for the others.
            var offsets = mStartingCameraCalibrationData[0]
                .DrawerCalData
                .Select(d => d.Offsets).ToList();
            Array.Copy(CalStripAnalyzer.CanvasOffsets.ToArray(), offsets[mDrawerId - 1], CalStripAnalyzer.CanvasOffsets.Count);

            // Zero-based counter over the executers in CameraSetInterface order, used as the index
            // into every per-camera analyzer array.
            var cameraId = 0;
            var commands = new List<HardwareCommandQueue>();
            foreach (IHardwareCommandExecuter exec in mHardware.CameraSetInterface)
            {
                // Cameras 0 to 2, or every camera when there is no right strip, take their
                // exposure from the left strip. Later cameras index the right strip by cameraId +
                // 1 minus the right strip's first camera id, turning the zero-based counter into a
                // one-based id first.
                if(CalibrationStripRight == null || cameraId < 3)
                    mLastExposures[cameraId] = CalibrationStripLeft[cameraId].CalImage.ShutterWidth;
                else
                    mLastExposures[cameraId] = CalibrationStripRight[cameraId - CalibrationConstants.CAL_STRIP_RIGHT.CameraIds[0] + 1].CalImage.ShutterWidth;

                mLogInfo.AppendLine($"  CameraID = {cameraId + 1}");
                var cameraQueue = new HardwareCommandQueue(exec, ConditionLocations.PerformCalibration);

                if (mFullCalibration)
                {
                    // Both green gains come from the single Green value, and every gain is rounded
                    // to an integer.
                    var calData = new CameraCalibrationData.CameraChipConfigData
                    {
                        ColumnSize = 1280,
                        ColumnStart = CalStripAnalyzer.ColumnStarts[cameraId],
                        RedGain = (int)Math.Round(CalStripAnalyzer.ColorGains[cameraId].Red),
                        Green1Gain = (int)Math.Round(CalStripAnalyzer.ColorGains[cameraId].Green),
                        Green2Gain = (int)Math.Round(CalStripAnalyzer.ColorGains[cameraId].Green),
                        BlueGain = (int)Math.Round(CalStripAnalyzer.ColorGains[cameraId].Blue)
                    };
                    mLogInfo.AppendLine($"      SendCalDataCommand: camConfig = {calData.LogInfo()}");
                    cameraQueue.Commands.Enqueue(new SendCalDataCommand(calData));
                    // Queued right after the chip config so the burn stores the config just sent.
                    cameraQueue.Commands.Enqueue(new BurnCameraWindowDataCommand());

                    mLogInfo.AppendLine("      SendDewarpAveragesDataCommand:");
                    mLogInfo.AppendLine("          DewarpColumns = " + string.Join(",", CalStripAnalyzer.DewarpColumns[cameraId]));
                    mLogInfo.AppendLine("          DewarpRows = " + string.Join(",", CalStripAnalyzer.DewarpRows[cameraId]));
                    cameraQueue.Commands.Enqueue(new SendDewarpAveragesDataCommand(
                        CalStripAnalyzer.DewarpColumns[cameraId],
                        CalStripAnalyzer.DewarpRows[cameraId]));
                }

                // Only the first and last cameras get a nonzero delta: the stored dot offset plus
                // the old column start minus the new one. For example, offset 10, old start 100
                // and new start 96 give 14, moving the dot by the same 4 columns the window moved.
                int dotLocationDelta = 0;
                if (cameraId == 0 || cameraId == mHardware.CameraSetInterface.Count() - 1)
                    dotLocationDelta = mStartingCameraCalibrationData[cameraId].DrawerCalData[mDrawerId - 1].DotLocationOffset
                        + mStartingCameraCalibrationData[cameraId].CameraChipConfig.ColumnStart.Value
                        - CalStripAnalyzer.ColumnStarts[cameraId];

                mLogInfo.Append("      SetCameraDrawerData:");
                mLogInfo.Append($" {nameof(mDrawerId)} = {mDrawerId},");
                mLogInfo.Append($" FidSpacingsInDewarpedSpace = {CalStripAnalyzer.FidSpacingsInDewarpedSpace[cameraId]},");
                mLogInfo.Append($" {nameof(dotLocation)} = {dotLocationDelta},");
                mLogInfo.AppendLine($" Rcp = {CalStripAnalyzer.Rcps[cameraId].LogInfo()}");
                cameraQueue.Commands.Enqueue(new SetCameraDrawerData(
                    mDrawerId,
                    CalStripAnalyzer.FidSpacingsInDewarpedSpace[cameraId],
                    dotLocationDelta,
                    CalStripAnalyzer.Rcps[cameraId]
                ));
                // Each camera receives the full canvas offset list for all drawers, not only this
                // drawer's part.
                cameraQueue.Commands.Enqueue(new SetCanvasOffsetsCommand(offsets));
                commands.Add(cameraQueue);
                ++cameraId;
            }
            // All queues run together, and OnCameraCommandsFinished gets the combined result.
            new MultiHardwareCommandQueues(commands, OnCameraCommandsFinished);
        }

        /// <summary>
        /// Forwards only the command results to the callback, and does nothing if the callback is
        /// null; the calibration data argument is not read.
        /// </summary>
        private void OnReportCameraCalibrationDataCommandResponse(
            Action<CommandResults> callback,
            CommandResults results,
            CameraCalibrationData calibrationData)
        {
            if (callback == null) return;
            callback(results); 
        }

        private void OnCameraCommandsFinished(ConditionInfo result)
        {
            // On failure Finish is not called and the analyzer results are not logged; the
            // failure goes to the caller's callback.
            if (result.Condition == ConditionCodes.Success)
            {
                // On success the analyzer's log is appended tab-indented under a heading before
                // Finish is called.
                mLogInfo.AppendLine("CalStripAnalyzer:");
                mLogInfo.Append(CalStripAnalyzer.LogInfo().PrependAllLines("\t"));
                Finish();
            }
            else
            {
                mCallback?.Invoke(result);
            }
        }

    }
}
