/*
 * Runs a calibration sequence over drawers and strip sides, and collects each camera's calibration
 * and dewarp data before and after it. Start stores the result callback and loads the starting
 * data from every camera through command queues. It then calls DetermineNextStep, which takes the
 * first incomplete task, builds controllers for that strip's cameras and publishes them as an
 * overlay. The overlay's result goes to TaskDone, which marks the task complete, passes the
 * finders to the subclass and loops back. When no task is left, the subclass's TasksCompleted
 * runs, and Finish reloads the data, writes the combined log and reports through the stored
 * callback.
 */
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// WorkerTask is the setting up of hardware and software necessary to be in a state
    /// that a particular calibration task can properly finish the task.
    /// In the case of camera finders, that's focusing the camera on the strip while having
    /// the camera controller aim a light at the camera.
    /// </summary>
    public class WorkerTask
    {
        public int DrawerId { get; }
        public bool IsRightStrip { get; }
        /// <summary>
        /// Set only by TaskDone on success, and DetermineNextStep works through the tasks where it
        /// is still false, in list order.
        /// </summary>
        public bool IsComplete { get; set; } = false;

        public WorkerTask(int drawerId, bool isRightStrip)
        {
            DrawerId = drawerId;
            IsRightStrip = isRightStrip;
        }
    }

    public abstract class AbstractCalibrationWorker
    {
        /// <summary>
        /// Read inside the base constructor to build the first log line, so an override must not
        /// rely on fields that a subclass constructor sets, because the subclass constructor body
        /// has not run yet at that point.
        /// </summary>
        protected abstract string mTitle { get; }

        private object mLockObject = new object();

        protected IToolboxHAL mHardware;
        protected Action<ConditionInfo> mCallback;
        protected IDisplayManagerInfo mInfo;
        /// <summary>
        /// Holds one task per drawer, followed by a right-strip task when there are two strips, so
        /// every drawer's left strip is handled before its right strip.
        /// </summary>
        private List<WorkerTask> mTasks = new List<WorkerTask>();
        protected bool mTwoStrips;

        // useful for logging and calcing finished calibration data
        protected CameraCalibrationData[] mStartingCameraCalibrationData;
        protected CalibrationStripDewarpCorrected[] mStartingDewarpCorrected;
        protected CameraCalibrationData[] mFinalCameraCalibrationData;
        protected CalibrationStripDewarpCorrected[] mFinalDewarpCorrected;
        protected StringBuilder mLogInfo = new StringBuilder();
        /// <summary>
        /// When true, LogInfo puts the starting calibration and dewarp data in front of everything
        /// already in mLogInfo.
        /// </summary>
        private bool mLogStartingInfo;

        protected abstract void TasksCompleted();
        protected abstract CameraController GetCameraController(int idx, CameraHW camera, int drawerPosition);
        protected abstract void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders);

        /// <summary>
        /// For example, drawerIds [1,2] with six cameras gives tasks (1,L),(1,R),(2,L),(2,R), while
        /// with four cameras it gives only (1,L),(2,L).
        /// </summary>
        protected AbstractCalibrationWorker(List<int> drawerIds, IDisplayManagerInfo info, IToolboxHAL hardware, bool logStartingInfo)
        {
            mInfo = info;
            mHardware = hardware;
            mLogStartingInfo = logStartingInfo;

            mLogInfo.AppendLine(mTitle + ": Drawer IDs = " + string.Join(",", drawerIds));
            mTwoStrips = HasTwoStrips(hardware.CameraCalibrationDataSet.Count);
            mTasks = new List<WorkerTask>();
            foreach (var drawerId in drawerIds)
            {
                mTasks.Add(new WorkerTask(drawerId, false));
                if (mTwoStrips) { mTasks.Add(new WorkerTask(drawerId, true)); }
            }
        }

        public void Start(Action<ConditionInfo> callback)
        {
            // Stored before loading begins, because the background work in the load handlers
            // reports any errors through mCallback.
            mCallback = callback;

            LoadStartingCalibrationData(result => DetermineNextStep());
        }

        /// <summary>
        /// For example, four cameras give one strip and eight give two.
        /// </summary>
        protected virtual bool HasTwoStrips(int numCameras) { return numCameras > 4; }

        protected virtual int[] GetCameraIds(bool isRightStrip) { return isRightStrip ? CalibrationConstants.CAL_STRIP_RIGHT.CameraIds : CalibrationConstants.CAL_STRIP_LEFT.CameraIds; }

        protected virtual string GetInstructions(WorkerTask theTask) { return $"{mTitle} - {ToolControlSystem.LocalizedText.GUIStrings.Drawer} {theTask.DrawerId} - {(theTask.IsRightStrip ? ToolControlSystem.LocalizedText.GUIStrings.Right : ToolControlSystem.LocalizedText.GUIStrings.Left)}"; }

        protected void DetermineNextStep()
        {
            var nextTask = mTasks.FirstOrDefault(t => !t.IsComplete);

            if (nextTask == null)
            {
                TasksCompleted();
                return;
            }

            var camIds = GetCameraIds(nextTask.IsRightStrip);
            // DrawerId is 1-based, so drawer 1 reads DrawerCalData[0], and the position always
            // comes from the first calibration data set.
            var drawerPosition = mHardware.CameraCalibrationDataSet.First().DrawerCalData[nextTask.DrawerId - 1].DrawerPosition;

            // The idx passed to GetCameraController is the camera's position within the filtered
            // list, not its CameraId; with strip IDs {5,6,7,8}, camera 5 gets idx 0.
            var controllers = mHardware.CameraSetInterface.Select(c => (CameraHW)c).Where(c => camIds.Contains(c.CameraId)).Select((c, idx) => GetCameraController(idx, c, drawerPosition)).ToList();

            // The lambda captures nextTask, so the overlay's result is routed to TaskDone for this
            // task.
            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MultiCameraControllerVM(controllers, mInfo, GetInstructions(nextTask), (result, controller) => TaskDone(result, nextTask, controller)));
        }

        private void TaskDone(ConditionCodes result, WorkerTask task, MultiCameraControllerVM controller)
        {
            // Exceptions thrown inside this work are reported through mCallback with the
            // strip-calibration condition location.
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CouldNotFindCameraStripAttemptingCalibration, mCallback, () =>
            {
                if (result == ConditionCodes.Success)
                {
                    task.IsComplete = true;
                    OnTaskDone(task, controller.CameraControllers.Select(c => c.ValidFinder));
                    // The next step is requested only once the current overlay has been disposed,
                    // and FinishCommand runs after DetermineNextStep has returned.
                    controller.Dispose(() => { DetermineNextStep(); controller.FinishCommand.Execute(null); });
                }
                else
                {
                    // On failure the task stays incomplete and no next step is scheduled, so the
                    // sequence stops at this task and the caller receives the condition.
                    var conditionInfo = new ConditionInfo(result, ConditionLocations.CouldNotFindCameraStripAttemptingCalibration, null);
                    mCallback?.Invoke(conditionInfo);
                }
            });
        }

        private void LoadStartingCalibrationData(Action<ConditionInfo> callback)
        {
            // Both arrays are sized to the camera count and filled at CameraId - 1, so camera IDs
            // must run from 1 to the count.
            mStartingCameraCalibrationData = new CameraCalibrationData[mHardware.CameraSetInterface.Count()];
            mStartingDewarpCorrected = new CalibrationStripDewarpCorrected[mHardware.CameraSetInterface.Count()];

            LoadCalibrationData(mStartingCameraCalibrationData, mStartingDewarpCorrected, callback);
        }

        private void LoadFinalCalibrationData(Action<ConditionInfo> callback)
        {
            mFinalCameraCalibrationData = new CameraCalibrationData[mHardware.CameraSetInterface.Count()];
            mFinalDewarpCorrected = new CalibrationStripDewarpCorrected[mHardware.CameraSetInterface.Count()];

            LoadCalibrationData(mFinalCameraCalibrationData, mFinalDewarpCorrected, callback);
        }

        private void LoadCalibrationData(CameraCalibrationData[] dataArray, CalibrationStripDewarpCorrected[] dewarpArray, Action<ConditionInfo> callback)
        {
            // Each camera gets its own queue, and the calibration data command is listed before
            // the dewarp command because the dewarp handler reads the chip config that the first
            // response stores in dataArray.
            var cmdQs = mHardware.CameraSetInterface
                                 .Select(cam => new HardwareCommandQueue(cam, ConditionLocations.CouldNotFindCameraStripAttemptingCalibration,
                                    new List<IHardwareCommandProvider>{GetCalibrationDataCommand(dataArray),
                                        GetCameraDewarpAveragesDataCommand(((CameraHW)cam).CameraId, dewarpArray, dataArray)}))
                                 .ToList();

            new MultiHardwareCommandQueues(cmdQs, callback);
        }

        private IHardwareCommandProvider GetCalibrationDataCommand(CameraCalibrationData[] destArray)
        {
            return new ReportCameraCalibrationDataCommand((result, data, callback) => OnReportCameraCalibrationDataCommandResponse(result, data, callback, destArray));
        }

        private void OnReportCameraCalibrationDataCommandResponse(CommandResults result, CameraCalibrationData calibrationData, Action<CommandResults> callback, CameraCalibrationData[] destArray)
        {
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CouldNotFindCameraStripAttemptingCalibration, mCallback, () =>
            {
                // Stored by the CameraId in the response, not by the order in which the responses
                // arrive.
                destArray[calibrationData.CameraId - 1] = calibrationData;
                callback?.Invoke(result);
            });
        }

        private IHardwareCommandProvider GetCameraDewarpAveragesDataCommand(int cameraId, CalibrationStripDewarpCorrected[] destArray, CameraCalibrationData[] calData)
        {
            return new ReportCameraDewarpAveragesDataCommand((result, dataX, dataY, callback) => OnReportCameraDewarpAveragesDataCommandResponse(result, cameraId, dataX, dataY, callback, destArray, calData));
        }

        private void OnReportCameraDewarpAveragesDataCommandResponse(CommandResults result, int cameraId, double[] dataX, double[] dataY, Action<CommandResults> callback, CalibrationStripDewarpCorrected[] destArray, CameraCalibrationData[] calData)
        {
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CouldNotFindCameraStripAttemptingCalibration, mCallback, () =>
            {
                // This needs calData for the same camera to be filled already by the calibration
                // data response.
                var chip = calData[cameraId - 1].CameraChipConfig; // get the window/resolution config for this strip
                // The dewarp origin is the chip window's start column and its row start in image
                // space.
                destArray[cameraId - 1] = new CalibrationStripDewarpCorrected(cameraId, dataX, dataY, new Point(chip.ColumnStart.Value, chip.RowStartImageSpace.Value));
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// The final data is reloaded in the background, and the log is written before the result
        /// is passed to the caller.
        /// </summary>
        protected void Finish()
        {
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CouldNotFindCameraStripAttemptingCalibration, mCallback, () =>
            {
                LoadFinalCalibrationData(result => 
                {
                    Log.Write(LogInfo());
                    mCallback?.Invoke(result);
                });
            });

        }

        protected string LogInfo()
        {
            // Each Insert(0, ...) goes in front of the last one, so the cameras are walked in
            // reverse to end up in forward order. With cameras 1 and 2, camera 2 is inserted first
            // and then camera 1 above it, and the calibration data and its header are then placed
            // above both.
            if (mLogStartingInfo) { 
                // build the log string out of the results
                foreach (var data in Enumerable.Reverse(mStartingDewarpCorrected))
                {
                    mLogInfo.Insert(0, data.LogInfo().PrependAllLines("\t"));
                    mLogInfo.Insert(0, $"Starting Dewarp {data.CameraId}:" + Environment.NewLine);
                }

                mLogInfo.Insert(0, CameraCalibrationData.LogInfo(mStartingCameraCalibrationData).PrependAllLines("\t") + Environment.NewLine);
                mLogInfo.Insert(0, "Starting Calibration Data:" + Environment.NewLine);
            }

            // The final sections are appended after the title line and any text the subclasses
            // have added.
            mLogInfo.AppendLine("Final Calibration Data:");
            mLogInfo.AppendLine(CameraCalibrationData.LogInfo(mFinalCameraCalibrationData).PrependAllLines("\t"));

            foreach (var data in mFinalDewarpCorrected)
            {
                mLogInfo.AppendLine($"Final Dewarp {data.CameraId}:");
                mLogInfo.Append(data.LogInfo().PrependAllLines("\t"));
            }
            
            return mLogInfo.ToString();
        }
    }
}
