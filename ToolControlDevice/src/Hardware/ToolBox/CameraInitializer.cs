/*
 * Starts every camera board at startup and collects its calibration and health data. Start creates
 * a status entry for each CameraHardwareSlots value and launches a CameraBoard.Initializer for
 * every slot except Master. Master is launched only once all other waited-on slots have reported.
 * Status text and results come back through callbacks that share one lock, so once the final
 * result is sent, later callbacks change nothing. The first successful camera's calibration sets
 * how many cameras are expected. FinishProcess then checks the outcome, builds the CameraHW list,
 * disposes the initializers and passes the result to the Start callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Initialize the camera at startup and get all the calibration and system data for all cameras
    /// </summary>
    public class CameraInitializer : IHardwareInitializer
    {
        /// <summary>
        /// Lock and flag for only sending results once from OnCameraInitializerResultReported
        /// </summary>
        private object mResultsLock = new object();
        /// <summary>
        /// Set only in FinishProcess, which runs inside mResultsLock. After that, both callbacks
        /// return without touching any state.
        /// </summary>
        private volatile bool mResultsSent = false;

        public event Action<string> StatusUpdated;
        /// <summary>
        /// Stored by Start and invoked by FinishProcess with the final result.
        /// </summary>
        private Action<ConditionInfo> mCallback;

        /// <summary>
        /// Filled in launch order, so Master is appended last. FinishProcess walks it in slot order
        /// to wrap or dispose hardware.
        /// </summary>
        private List<CameraBoard.Initializer> mCameraInitializers = new List<CameraBoard.Initializer>();
        private FirmwareVersions mFirmwareVersions;
        /// <summary>
        /// Holds one entry per CameraHardwareSlots value, created in Start. The First lookups by
        /// slot throughout the class depend on that.
        /// </summary>
        private List<CameraInitStatus> mLastReportedCameraStatuses;
        //the first report that a camera is connectd and working. used for knowing if 4 cameras are supposed to be connected
        //or 8
        private CameraCalibrationData mFirstReportedCalibrationData;

        /// <summary>
        /// If nothing is set, we have a problem
        /// </summary>
        public List<CameraHW> InitializedCameraHardwareSet = new List<CameraHW>(); 

        public List<CameraCalibrationData> CameraCalibrationDataSet;
        public List<CameraHealthInfo> CameraHealthDataSet;

        /// <summary>
        /// Counts only Success results. Completion compares it with NumSystemCameras from the first
        /// successful camera.
        /// </summary>
        private int mSuccessfulCamerasReported = 0;

        public CameraInitializer(FirmwareVersions versionInfo)
        {
            mFirmwareVersions = versionInfo;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mLastReportedCameraStatuses = new List<CameraInitStatus>();
            // Every enum value gets an entry, including Master and an Unconfigured value, whose
            // entry starts hidden and not waited on.
            var cameraHardwareSlots = Enum.GetValues(typeof(CameraHardwareSlots)).Cast<CameraHardwareSlots>().ToList();

            foreach (var camSlot in cameraHardwareSlots)
            {
                var status = new CameraInitStatus(camSlot);
                mLastReportedCameraStatuses.Add(status);

                if (camSlot == CameraHardwareSlots.Master)
                {
                    //master is last to finish
                    status.UpdateStatus(GUIStrings.WaitingForOtherCameras);
                }
                else
                {
                    // Every slot other than Master, Unconfigured included, is launched right away.
                    AddInitializer(camSlot);
                }
            }
        }

        private void AddInitializer(CameraHardwareSlots camSlot)
        {
            var hardwareInterface = new HardwareInterface(camSlot);
            var initializer = new CameraBoard.Initializer(mFirmwareVersions, hardwareInterface);

            mCameraInitializers.Add(initializer);
            initializer.StatusUpdatedAlt += OnCameraInitializerStatusUpdated;
            // The result callback receives the initializer itself, so ProcessInitResult can read
            // its slot and calibration data.
            initializer.Start(OnCameraInitializerResultReported);
        }

        private void UpdateStatusAllCameras()
        {
            if (StatusUpdated != null)
            {
                // Joins the latest text of each shown slot that has reported something, one line
                // per slot. Hidden slots, such as ignored or Unconfigured ones, are omitted.
                StatusUpdated(String.Join("\n", mLastReportedCameraStatuses.Where(s => s.ShowStatus && s.LastStatus != null).Select(s => s.LastStatus)));
            }
        }

        private void OnCameraInitializerStatusUpdated(string status, CameraHardwareSlots slot)
        {
            lock (mResultsLock)
            {
                // Once FinishProcess has run, late status updates are dropped so the final text
                // stays as it was.
                if (!mResultsSent)
                {
                    mLastReportedCameraStatuses.First(s => s.CameraSlot == slot).UpdateStatus(status);
                    UpdateStatusAllCameras();
                }
            }
        }

        private void OnCameraInitializerResultReported(ConditionInfo result, CameraBoard.Initializer sender)
        {
            lock(mResultsLock)
            {
                if (!mResultsSent)
                {
                    ProcessInitResult(result, sender);
                }
            }
        }

        /// <summary>
        /// Hides a slot and stops waiting on it, so it no longer blocks the "all reported" check.
        /// </summary>
        private void MarkCameraAsIgnore(CameraHardwareSlots slot)
        {
            var statusForCamera = mLastReportedCameraStatuses.First(s => s.CameraSlot == slot);
            statusForCamera.ShowStatus = false;
            statusForCamera.WaitingForResults = false;
        }

        private void ProcessInitResult(ConditionInfo result, CameraBoard.Initializer sender)
        {
            var statusForCamera = mLastReportedCameraStatuses.First(s => s.CameraSlot == sender.AssignedCameraSlot);
            // The slot stops counting as pending whatever the outcome. ReportedResult feeds the
            // failure summary and the unconfigured check.
            statusForCamera.UpdateStatus(result.Condition.ToString());
            statusForCamera.WaitingForResults = false;
            statusForCamera.ReportedResult = result.Condition;

            if (result.Condition == ConditionCodes.Success)
            {
                //this is a successful camera
                mSuccessfulCamerasReported++;

                if (mFirstReportedCalibrationData == null)
                {
                    //first successful camera determines if we have 4 or 8
                    mFirstReportedCalibrationData = sender.CalibrationInfo;
                    // With 4 cameras, Slave3 and Slave4 are neither waited on nor shown, and the
                    // Caboose slot is relabelled as camera 4.
                    if (mFirstReportedCalibrationData.NumSystemCameras == 4)
                    {
                        MarkCameraAsIgnore(CameraHardwareSlots.Slave3);
                        MarkCameraAsIgnore(CameraHardwareSlots.Slave4);

                        mLastReportedCameraStatuses.First(s => s.CameraSlot == CameraHardwareSlots.Caboose).StatusPrepend = String.Format("{0} 4", GUIStrings.Camera);
                    }
                }
            }
            else if (!statusForCamera.ShowStatus)
            {
                //this is a camera we want to ignore
                if (result.Condition != ConditionCodes.MasterCardAppVersionMismatch)
                {
                    statusForCamera.ShowStatus = true;
                    UpdateStatusAllCameras();
                }
                return;
            }

            //if all non-master statuses have reported
            if (mLastReportedCameraStatuses.All(s => !s.WaitingForResults || s.CameraSlot == CameraHardwareSlots.Master))
            {
                var masterCamStatus = mLastReportedCameraStatuses.First(s => s.CameraSlot == CameraHardwareSlots.Master);

                // Master still pending means this is the moment the other slots finished, so
                // Master is launched now. Its own result later reaches the else branch.
                if (masterCamStatus.WaitingForResults)
                {
                    //if all non-master cameras have reported but the master had not, we can start the master and proceed
                    masterCamStatus.UpdateStatus(GUIStrings.Connecting);
                    AddInitializer(CameraHardwareSlots.Master);

                }
                else
                {
                    //if the number of successful cameras matches the system config, we're done.
                    if (mSuccessfulCamerasReported == (mFirstReportedCalibrationData?.NumSystemCameras ?? -1))
                    {
                        FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Firmware));
                    }
                    else
                    {
                        //some camera somewhere failed

                        var cameraTempStatuses = String.Join("\n", mLastReportedCameraStatuses.Where(s => s.ShowStatus && s.ReportedResult != ConditionCodes.Success).Select(s => String.Format("{0}: {1}", s.StatusPrepend, s.ReportedResult)));

                        FinishProcess(new ConditionInfo(ConditionCodes.CalibrationError, ConditionLocations.Firmware, cameraTempStatuses));
                    }
                }
            }

            UpdateStatusAllCameras();
        }

        private void FinishProcess(ConditionInfo result)
        {
            // FinishProcess is called under the lock, so every callback that gets the lock after
            // this point sees the flag and returns.
            mResultsSent = true;
            Common.Log.Write(result.DevInfo());

            // An UnconfiguredCamera report from any slot overrides the result, even Success.
            if (mLastReportedCameraStatuses.Any(s => s.ReportedResult == ConditionCodes.UnconfiguredCamera))
            {
                Common.Log.Write(Common.Log.Type.Error, "Detected unconfigured camera connected during init");

                result.Condition = ConditionCodes.UnconfiguredCamera;
                result.Details = "*System requires drawer configuration process to proceed";
            }

            var cameraHealthInfos = mCameraInitializers.Where(c => c.HealthInfo != null).OrderBy(c => c.AssignedCameraSlot).Select(c => c.HealthInfo).ToList();
            CameraCalibrationDataSet = mCameraInitializers.Where(c => c.CalibrationInfo != null).OrderBy(c => c.AssignedCameraSlot).Select(c => c.CalibrationInfo).ToList();
            CameraHealthDataSet = mCameraInitializers.Where(c => c.HealthInfo != null).OrderBy(c => c.AssignedCameraSlot).Select(c => c.HealthInfo).ToList();

            Common.Log.Write(CameraHealthInfo.LogInfo(cameraHealthInfos));
            Common.Log.Write(CameraCalibrationData.LogInfo(CameraCalibrationDataSet));

            if (result.Condition == ConditionCodes.Success)
            {
                // The health check runs only when everything else passed, and its returned object
                // replaces the result.
                result = CameraHealthInfo.CheckForInitializeFailures(cameraHealthInfos);
            }

            if (result.Condition == ConditionCodes.Success)
            {
                foreach (var calibrationInfo in CameraCalibrationDataSet)
                {
                    // The first calibration is non-null here, because Success required the count
                    // to match its NumSystemCameras. Any one mismatching camera changes the
                    // condition.
                    if (!mFirstReportedCalibrationData.IsConsistentSystemConfig(calibrationInfo))
                    {
                        result.Condition = ConditionCodes.CameraSystemDataDoesNotMatch;
                    }
                }
            }
            bool shiftCameraIndicesForFourConfig;

            if (result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.HelpGreenRestartApplication)
            {
                shiftCameraIndicesForFourConfig = true;
            }
            else
            {
                shiftCameraIndicesForFourConfig = false;
            }

            InitializedCameraHardwareSet = new List<CameraHW>();
            // Example: if three initializers with calibration data come in slot order, they get
            // indices 1, 2 and 3 when shifting. Without shifting, each keeps its own slot value.
            var indexShift = 1;

            foreach (var initializer in mCameraInitializers.OrderBy(i => i.AssignedCameraSlot))
            {
                if (initializer.CalibrationInfo != null)
                {
                    InitializedCameraHardwareSet.Add(new CameraHW( initializer.HardwareInterface, shiftCameraIndicesForFourConfig ? (int)(CameraHardwareSlots)indexShift++ : (int)initializer.AssignedCameraSlot ));
                }
                else
                {
                    // Interfaces without calibration data are disposed here. Those with
                    // calibration data are handed to CameraHW instead.
                    initializer.HardwareInterface.Dispose();
                }
                
                initializer.Dispose();
            }

            mCallback?.Invoke(result);
        }
        /// <summary>
        /// Per-slot display and progress state, guarded by mResultsLock through the callers.
        /// </summary>
        private class CameraInitStatus
        {
            public bool ShowStatus;
            public string StatusPrepend;
            public ConditionCodes ReportedResult;
            public bool WaitingForResults;
            public CameraHardwareSlots CameraSlot;

            public string LastStatus { get; private set; }

            public CameraInitStatus(CameraHardwareSlots slot)
            {
                // An Unconfigured slot is never waited on and starts hidden. ProcessInitResult
                // shows it only if it reports a failure other than a version mismatch.
                if (slot == CameraHardwareSlots.Unconfigured)
                {
                    ShowStatus = false;
                    WaitingForResults = false;
                    StatusPrepend = "*Unconfigured camera";
                }
                else
                {
                    ShowStatus = true;
                    WaitingForResults = true;
                    StatusPrepend = String.Format("{0} {1}", GUIStrings.Camera, (int)slot);
                }
                LastStatus = null;
                CameraSlot = slot;
            }

            public void UpdateStatus(string status)
            {
                // Always prefixes the text with the slot label, so relabelling StatusPrepend
                // affects only later updates.
                LastStatus = StatusPrepend + ": " + status;
            }
        }
    }
}
