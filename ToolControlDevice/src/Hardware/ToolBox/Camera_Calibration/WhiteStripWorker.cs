/*
 * Measures the white strip on three drawers and programs each camera's crop window and cut-ins
 * from the results. The tasks cover the last drawer, then drawer 2, then drawer 1. Each finished
 * task stores its finders in a per-camera grid with one slot per analysed drawer, keeping the left
 * and right strips apart. When all tasks are done, a WhiteStripAnalyzer is built from the grids
 * and its per-camera results fill one command queue per camera; Finish runs only if every queue
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripWorker : AbstractCalibrationWorker
    {
        #region private fields
        WhiteStripAnalyzer mWhiteStripAnalyzer = null;
        /// <summary>
        /// The outer index is the camera's position within its strip, and the inner index is the
        /// drawer slot chosen in OnTaskDone.
        /// </summary>
        List<WhiteStripFinder[]> mWhiteStripLeft = new List<WhiteStripFinder[]>();
        List<WhiteStripFinder[]> mWhiteStripRight = new List<WhiteStripFinder[]>();

        const int NUM_DRAWERS_ANALYZED = 3;
        protected override string mTitle
        {
            get { return GUIStrings.WhiteStrip; }
        }

        #endregion

        public WhiteStripWorker(IDisplayManagerInfo info, IToolboxHAL hardware, bool logStartingInfo = true) 
            : base(GetDrawerIds(hardware), info, hardware, logStartingInfo)
        {
            mFinalCameraCalibrationData = new CameraCalibrationData[mHardware.CameraSetInterface.Count()];
            // Four camera rows are made whatever the camera count; right-strip rows are added only
            // when mTwoStrips is set.
            for (int i = 0; i < 4; ++i)
            {
                mWhiteStripLeft.Add(new WhiteStripFinder[NUM_DRAWERS_ANALYZED]);
                if (mTwoStrips)
                    mWhiteStripRight.Add(new WhiteStripFinder[NUM_DRAWERS_ANALYZED]);
            }
        }

        static List<int> GetDrawerIds(IToolboxHAL hardware)
        {
            int numDrawers = hardware.CameraCalibrationDataSet[0].NumToolboxDrawers;
            // The order is last drawer, then 2, then 1; with two drawers the list holds drawer 2
            // twice.
            return new List<int>() { numDrawers, 2, 1 };
        }

        protected override CameraController GetCameraController(int idx, CameraHW camera, int drawerPosition)
        {
            // The two flags are true for index 0 and index 3 respectively.
            return new CameraControllerWhiteStripVM(camera, drawerPosition, mInfo, idx == 0, idx == 3);
        }

        protected override void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders)
        {
            var findersRealType = finders.Select(f => (WhiteStripFinder)f).ToList();
            // Drawer 1 goes to slot 0, drawer 2 to slot 1, and any drawer from 3 upward to slot 2;
            // e.g. with 5 drawers, drawer 5 gives Min(3,5)−1 = 2. A repeated drawer overwrites its
            // slot.
            int topIdx = Math.Min(NUM_DRAWERS_ANALYZED, task.DrawerId) - 1;
            foreach (var finder in findersRealType)
            {
                var camId = finder.CameraId;
                // The row is the camera id minus the first camera id of that strip, so the strip's
                // first camera lands in row 0.
                if (task.IsRightStrip)
                    mWhiteStripRight[camId - CalibrationConstants.CAL_STRIP_RIGHT.CameraIds[0]][topIdx] = finder;
                else
                    mWhiteStripLeft[camId - CalibrationConstants.CAL_STRIP_LEFT.CameraIds[0]][topIdx] = finder;
            }
        }

        protected override void TasksCompleted()
        {
            mWhiteStripAnalyzer = new WhiteStripAnalyzer(mWhiteStripLeft, mWhiteStripRight);

            // idx follows the camera enumeration order, so Correcteds must be listed in the same
            // order.
            int idx = 0;
            var commandQueues = new List<HardwareCommandQueue>();
            foreach (var camera in mHardware.CameraSetInterface)
            {
                var queue = new HardwareCommandQueue(camera, ConditionLocations.WhiteStripAnalysis);
                // The crop window starts at the view row start of the camera's first corrected
                // entry.
                var topCalCropWindow = new CameraCalibrationData.CameraChipConfigData() { RowSize = 288, RowStartImageSpace = mWhiteStripAnalyzer.Correcteds[idx].First().CameraViewRowStart };  // RowSize to match calibration image size
                queue.Commands.Enqueue(new SendCalDataCommand(topCalCropWindow));
                queue.Commands.Enqueue(new BurnCameraWindowDataCommand());
                // Cut-ins are sent as two parallel arrays, with one value per corrected entry in
                // the analyzer's order.
                queue.Commands.Enqueue(new SetCutInValuesCommand(mWhiteStripAnalyzer.Correcteds[idx].Select(c => c.TopCutIn).ToArray(), mWhiteStripAnalyzer.Correcteds[idx].Select(c => c.BottomCutIn).ToArray()));
                commandQueues.Add(queue); ++idx;
            }
            // A failed send or burn goes to the caller's callback instead of finishing.
            new MultiHardwareCommandQueues(commandQueues, result => { if (result.Condition == ConditionCodes.Success) Finish(); else mCallback?.Invoke(result); });
        }
    }
}
