/*
 * Builds the toolbox hardware by running one board initializer at a time, each started from the
 * previous one's result callback. The Pi lock board goes first: on success the chain jumps to the
 * cameras, and on LegacyHardwareDetected it runs the battery control board (unless the
 * rechargeable config is NoBatteriesOrUPS) and then the lock board before the cameras. After the
 * cameras, each camera's image and zoom options are compared with the config and the license. On a
 * mismatch the cameras go to MaintenanceLocked, receive corrected settings through per-camera
 * command queues, and return to Idle. Every outcome ends in FinishProcess, which calls the
 * callback given to Start.
 */
using System;
using System.Linq;
using Common;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;

using ToolControlHardware.Communication.Commands;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

using ToolControlDevice.Hardware.LockBoard;
using ToolControlDevice.Hardware.LockBoard_PI;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class Initializer : IHardwareInitializer
    {
        /// <summary>
        /// Forwards status strings from whichever stage initializer is currently running.
        /// </summary>
        public event Action<string> StatusUpdated;

        private readonly WcfDeviceParameters mDeviceParameters;
        private readonly WcfConfig mDeviceConfig;

        /// <summary>
        /// The same object passed as buildTarget; each stage writes its interfaces into it.
        /// </summary>
        private IToolboxHAL mHardwareResult;
        private Action<ConditionInfo> mCallback;

        /// <summary>
        /// Created once per Start and passed to every stage initializer.
        /// </summary>
        private FirmwareVersions mVersionInfo;

        public Initializer(IToolboxHAL buildTarget, WcfDeviceParameters deviceParameters, WcfConfig deviceConfig)
        {
            mHardwareResult = buildTarget;

            mDeviceParameters = deviceParameters;
            mDeviceConfig = deviceConfig;
        }

        /// <summary>
        /// Holds the active stage. Each result handler unsubscribes from it before the next Start
        /// method replaces it, so a finished stage's status events are no longer forwarded.
        /// </summary>
        private IHardwareInitializer mCurrentInitializer;
        private void OnInitializerStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(status);
        }

        #region Start

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            mVersionInfo = new FirmwareVersions();

            Log.Write(mVersionInfo.LogInfo());

            /*
             * Initialization is done in a chain of functions using the callback function of one 
             * to activate the next, until initialization is complete for all boards.  The chain
             * also includes some error detection that quits the process and returns to the initial callback
             * if initialization fails for any one board, along with a message about what went wrong to assist
             * in resolving the problem
             */
            StartLockBoardPiInitialization();
        }

        #endregion

        #region LockBoardPI Initialization

        private void StartLockBoardPiInitialization()
        {
            mCurrentInitializer = new LockBoard_PI.Initializer(mHardwareResult, mVersionInfo, mDeviceParameters);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;

            mCurrentInitializer.Start(OnLockBoardPiInitializationResult);
        }

        private void OnLockBoardPiInitializationResult(ConditionInfo result)
        {
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;

            // A working Pi lock board skips both the battery control board and the plain lock
            // board stages.
            if (result.Condition == ConditionCodes.Success)
            {
                StartCameraInitialization();
            }
            else if (result.Condition == ConditionCodes.LegacyHardwareDetected)
            {
                Log.Write("Legacy hardware detected ... retrying");

                // Example: with NoBatteriesOrUPS the chain runs lock board and then cameras; with
                // any other config it runs battery board, lock board, then cameras.
                if(mDeviceParameters.RechargeableHardwareConfig != BatteryControlConfig.NoBatteriesOrUPS)
                {
                    StartBatteryControlBoardInitialization();
                }
                else
                {
                    Log.Write("Rechargeable hardware not present, initializing lock board");
                    StartLockBoardInitialization();
                }
            }
            else
            {
                FinishProcess(result);
            }
        }

        #endregion

        #region BatteryControlBoard Initialization

        private void StartBatteryControlBoardInitialization()
        {
            // The cast needs the HAL to implement IToolboxHalBatteryControlBoard, which
            // HwAbstractionLayer does; any other build target would throw InvalidCastException
            // here.
            mCurrentInitializer = new BatteryControlBoard.Initializer(
                (IToolboxHalBatteryControlBoard)mHardwareResult, mVersionInfo, mDeviceParameters.RechargeableHardwareConfig);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;

            mCurrentInitializer.Start(OnBatteryControlBoardInitializationResult);
        }

        private void OnBatteryControlBoardInitializationResult(ConditionInfo result)
        {
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;

            if (result.Condition == ConditionCodes.Success)
            {
                StartLockBoardInitialization();
            }
            else
            {
                FinishProcess(result);
            }
        }

        #endregion

        #region LockBoard Initialization
        private void StartLockBoardInitialization()
        {
            mCurrentInitializer = new LockBoard.Initializer(mHardwareResult, mVersionInfo, mDeviceParameters);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;

            mCurrentInitializer.Start(OnLockBoardInitializationResult);
        }

        private void OnLockBoardInitializationResult(ConditionInfo result)
        {
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;

            if (result.Condition == ConditionCodes.Success)
            {
                StartCameraInitialization();
            }
            else
            {
                FinishProcess(result);
            }
        }

        #endregion

        #region Camera Initialization


        private void StartCameraInitialization()
        {
            mCurrentInitializer = new CameraInitializer(mVersionInfo);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;

            mCurrentInitializer.Start(OnCameraInitializationResult);
        }

        private void OnCameraInitializationResult(ConditionInfo result)
        {
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;

            // The 'as' cast succeeds because StartCameraInitialization stored a CameraInitializer
            // in mCurrentInitializer.
            CameraInitializer cam = mCurrentInitializer as CameraInitializer;
            var camSet = cam.InitializedCameraHardwareSet;

            // These are assigned before the result is checked, so the HAL holds the camera set,
            // stitcher and aggregator even when camera initialization failed.
            mHardwareResult.CameraSetInterface = camSet;
            mHardwareResult.StichedImageProvider = new ImageStitcher(camSet);
            mHardwareResult.CameraCalibrationDataSet = cam.CameraCalibrationDataSet;

            mHardwareResult.ToolDetectEventProvider = new ToolDetectAggregator(camSet);

            if (result.Condition == ConditionCodes.Success)
            {
                CheckForCorrectSettings(mHardwareResult.CameraCalibrationDataSet, cam.CameraHealthDataSet);
            }
            else
            {
                FinishProcess(result);
            }
        }

        private void CheckForCorrectSettings(System.Collections.Generic.List<CameraCalibrationData> calDataSet,
            System.Collections.Generic.List<CameraHealthInfo> healthDataSet)
        {
            // Example: if the license is enabled and one camera lacks the ZoomID flag,
            // operatingOptionsNeedChange is true. With empty lists, Any returns false and
            // initialization succeeds straight away.
            ImageStorageOptions configuredImageOptions = mDeviceConfig.GetImageStorageOptions();

            //check image options
            var imageOptionsNeedChange = calDataSet.Any(ccd => ccd.ImagesToSend != configuredImageOptions);

            //check operating options
            var operatingOptionsNeedChange = healthDataSet.Any(hds =>
                hds.OptionsEnabled.HasFlag(CameraHealthInfo.CameraOperationalOptions.ZoomID) !=
                mDeviceParameters.AdvancedFeaturesLicenseEnabled);

            // Even if only one kind of setting differs, both kinds are sent to every camera.
            if (imageOptionsNeedChange || operatingOptionsNeedChange)
            {
                //log and change both
                Log.Write(Log.Type.CLIENT_WARNING,
                    $"Cameras required setting correction: {(imageOptionsNeedChange ? "image options" : string.Empty)} {(operatingOptionsNeedChange ? "operating options" : string.Empty)}");

                // Settings are only sent while the cameras are in MaintenanceLocked, so the mode
                // change comes first.
                SendMaintenanceLockedCommand();
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.InitializeCameraBoard));
            }
        }

        /// <summary>
        /// Sends all cameras into maintenance mode for updating camera settings
        /// </summary>
        private void SendMaintenanceLockedCommand()
        {
            //update camera system mode
            mHardwareResult.SendSetSystemMode(SystemModes.MaintenanceLocked, OnPutCamerasInMaintenanceLockedResult);
        }

        /// <summary>
        /// A failed mode change is reported as NoPower at InitializeCameraMaintenanceLocked.
        /// </summary>
        private void OnPutCamerasInMaintenanceLockedResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                SendCorrectCameraSettings();
            }
            else
            {
                //abort the initialization process and return error
                FinishProcess(new ConditionInfo(ConditionCodes.NoPower,
                    ConditionLocations.InitializeCameraMaintenanceLocked));
            }
        }

        private void SendCorrectCameraSettings()
        {
            // One queue per camera, each with two commands: the configured image storage options,
            // then the operational options matching the license.
            var cameraHwCommandQueues = mHardwareResult.CameraSetInterface
                .Select(cam => new HardwareCommandQueue(cam, ConditionLocations.InitializeCameraSettings,
                    new System.Collections.Generic.List<IHardwareCommandProvider>()
                    {
                        new SetAuditImageOptionsCommand(mDeviceConfig.GetImageStorageOptions(), false),
                        new SetCameraOperationalOptionsCommand(mDeviceParameters.AdvancedFeaturesLicenseEnabled, null)
                    })).ToList();

            // The chain continues only when this container calls OnSendCorrectCameraSettingsResult
            // with a ConditionInfo.
            var cameraSetCommandContainer = new MultiHardwareCommandQueues(cameraHwCommandQueues, OnSendCorrectCameraSettingsResult);
        }

        private void OnSendCorrectCameraSettingsResult(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                SendIdleCommand();
            }
            else
            {
                FinishProcess(result);
            }
        }

        private void SendIdleCommand()
        {
            // Takes the cameras out of MaintenanceLocked once their settings are corrected.
            mHardwareResult.SendSetSystemMode(SystemModes.Idle, OnReturnCamerasToIdleResult);
        }

        /// <summary>
        /// A successful return to Idle reports the same success as the case where no correction was
        /// needed.
        /// </summary>
        private void OnReturnCamerasToIdleResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                //success
                FinishProcess(new ConditionInfo(ConditionCodes.Success,ConditionLocations.InitializeCameraBoard));
            }
            else
            {
                //abort the initialization process and return error
                FinishProcess(new ConditionInfo(ConditionCodes.NoPower,
                    ConditionLocations.InitializeCameraIdle));
            }
        }


        #endregion

        /// <summary>
        /// Every branch of the chain ends here, so the caller's callback runs once for each Start.
        /// </summary>
        private void FinishProcess(ConditionInfo result)
        {
            mCallback?.Invoke(result);
        }
    }
}
