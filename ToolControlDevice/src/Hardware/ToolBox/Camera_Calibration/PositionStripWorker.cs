/*
 * Calibrates the position strip of one drawer using the first and last system cameras, then writes
 * the results to every camera. A single task runs with one strip, and each camera controller is
 * seeded with an approximate fid spacing and the exposure held in mLastExposures. OnTaskDone keeps
 * the first and last finders. TasksCompleted then turns their dot centres into view-space
 * locations, recomputes this drawer's canvas offsets and sends one command queue per camera.
 * Finish runs only if all queues succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.LocalizedText;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem;


namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class PositionStripWorker : AbstractCalibrationWorker
    {
        #region private fields
        int mDrawerId;
        PositionStripFinder PositionStripLeft;
        PositionStripFinder PositionStripRight;
        /// <summary>
        /// Exposure per camera, indexed by camera id minus 1; the array may be shared with other
        /// workers, and only its first and last entries are written here.
        /// </summary>
        int[] mLastExposures;
        #endregion

        protected override string mTitle
        {
            get { return GUIStrings.PositionStrip; }
        }

        public PositionStripWorker(int drawerId, IDisplayManagerInfo info, IToolboxHAL hardware, int[] lastExposures = null, bool logStartingInfo = true)
            : base(new List<int>() { drawerId }, info, hardware, logStartingInfo)
        {
            mDrawerId = drawerId;
            // Without a shared array, a fresh zero-filled one sized to the system camera count is
            // used.
            mLastExposures = lastExposures ?? new int[hardware.CameraCalibrationDataSet[0].NumSystemCameras];
        }


        protected override bool HasTwoStrips(int numCameras)
        {
            return false;
        }

        protected override int[] GetCameraIds(bool isRightStrip)
        {
            // The ids are 1 and the camera count, whichever strip is asked for.
            return new []{ 1, mHardware.CameraSetInterface.Count() };
        }

        protected override string GetInstructions(WorkerTask theTask)
        {
            return $"{mTitle} - {GUIStrings.Drawer} {theTask.DrawerId} - {GUIStrings.CalibrationPositionStripInstructions}";
        }

        protected override CameraController GetCameraController(int idx, CameraHW camera, int drawerPosition)
        {
            var fidSpacing = CalibrationConstants.Fid.GetApproximatePixelSpacing(drawerPosition);
            var rowStartImageSpace = mStartingCameraCalibrationData[camera.CameraId - 1].CameraChipConfig.RowStartImageSpace;
            // The exposure is the value last stored for this camera, or 0 if nothing has been
            // stored.
            return new CameraControllerPositionStripVM(camera, fidSpacing, mInfo, mLastExposures[camera.CameraId - 1], rowStartImageSpace, 288);
        }

        protected override void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders)
        {
            // The first finder is taken as left and the last as right; if only one finder arrives,
            // both refer to it.
            var positionStripFinders = finders.Select(f => (PositionStripFinder)f);
            PositionStripLeft = positionStripFinders.First();
            PositionStripRight = positionStripFinders.Last();
        }

        protected override void TasksCompleted()
        {
            // Storing the end cameras' exposures lets a later worker that shares this array start
            // from them.
            mLastExposures[0] = PositionStripLeft.CalImage.ShutterWidth;
            mLastExposures[mLastExposures.Length - 1] = PositionStripRight.CalImage.ShutterWidth;
            var fidSpacingOfSingleDrawer = mStartingCameraCalibrationData[0].DrawerCalData[mDrawerId - 1].FidSpacingInPixels;
            // Pairs each camera's data for this drawer with the dewarp-corrected entry at the same
            // index, so both lists must be in camera order.
            var correctedSingleDrawerRcp = mStartingCameraCalibrationData.Select(c => c.DrawerCalData[mDrawerId - 1]).Select((d, idx) => new CalibrationStripRcpCorrected(mStartingDewarpCorrected[idx], d.Rcp)).ToList();
            // Converts the found centre to view space: the centre in raw calibration space plus
            // the image origin X, minus the chip column start; e.g. 150 + 40 − 24 = 166.
            int viewDotLocationLeft = PositionStripLeft.CenterXInCalibrationRawSpace + PositionStripLeft.CalImage.Origin.X - mStartingCameraCalibrationData[0].CameraChipConfig.ColumnStart.Value;
            int viewDotLocationRight = PositionStripRight.CenterXInCalibrationRawSpace + PositionStripRight.CalImage.Origin.X - mStartingCameraCalibrationData[mHardware.CameraSetInterface.Count() - 1].CameraChipConfig.ColumnStart.Value;
            // These are the array objects held by the first camera's drawer data, so the
            // Array.Copy below writes this drawer's new offsets into that data in place.
            var anchorOffsets = mStartingCameraCalibrationData[0].DrawerCalData.Select(d => d.Offsets).ToList();

            // Copies NumSystemCameras values, one per camera, computed with the first camera's fid
            // spacing for this drawer.
            Array.Copy(CalibrationStripCanvasOffsetsGenerator.GetCanvasOffsets(correctedSingleDrawerRcp, viewDotLocationLeft, fidSpacingOfSingleDrawer).ToArray(),
                       anchorOffsets[mDrawerId - 1], 
                       mStartingCameraCalibrationData[0].NumSystemCameras);

            var commandQueues = new List<HardwareCommandQueue>();
            int camIdx = 0;
            foreach (var camera in mHardware.CameraSetInterface)
            {
                mLogInfo.AppendLine($"CameraID = {camIdx + 1}");
                var queue = new HardwareCommandQueue(camera, ConditionLocations.PerformCalibration);
                // Only the two end cameras get drawer data; every camera gets the full offset
                // table for all drawers.
                if ((camIdx == 0) || (camIdx == mHardware.CameraSetInterface.Count() - 1))
                {
                    var viewDotLocation = (camIdx == 0)? viewDotLocationLeft : viewDotLocationRight;
                    var fidSpacing = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId - 1].FidSpacingInPixels;
                    var rcp = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId - 1].Rcp;
                    mLogInfo.AppendLine("  SetCameraDrawerData:");
                    mLogInfo.AppendLine($"      {nameof(mDrawerId)} = {mDrawerId}");
                    mLogInfo.AppendLine($"      {nameof(fidSpacing)} = {fidSpacing}");
                    mLogInfo.AppendLine($"      {nameof(viewDotLocation)} = {viewDotLocation}");
                    mLogInfo.AppendLine("      rcp = " + rcp.LogInfo());
                    queue.Commands.Enqueue(new SetCameraDrawerData(mDrawerId, fidSpacing, viewDotLocation, rcp));
                }
                queue.Commands.Enqueue(new SetCanvasOffsetsCommand(anchorOffsets));
                commandQueues.Add(queue);
                ++camIdx;
            }

            // Write new offsets in each camera, keeping first and last drawer position camera values correct.
            new MultiHardwareCommandQueues(commandQueues, OnCameraCommandsFinished);
        }

        /// <summary>
        /// Finish is reached only on success; any other result goes to the caller's callback.
        /// </summary>
        private void OnCameraCommandsFinished(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
                Finish();
            else
                mCallback?.Invoke(result);
        }

    }
}
