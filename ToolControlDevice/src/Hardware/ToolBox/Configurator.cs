/*
 * Configures the camera boards of a toolbox one at a time, through a chain of asynchronous
 * callbacks. Start shuts the cameras down, powers them all off and waits for the power to settle.
 * It then opens a connection listener on every camera slot and powers on one target slot. When a
 * listener reports a connection, a camera board initializer runs, then the system config and
 * camera id are sent, the camera is powered off again and the target moves on until Caboose is
 * done. Each failure or timeout ends the chain in FinishProcess, which reports one ConditionInfo
 * to the callback given to Start.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Toolbox.Configuration;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class Configurator : IHardwareInitializer
    {
        #region Properties and Fields

        /// <summary>
        /// Set by Start and invoked by FinishProcess with the final result.
        /// </summary>
        private Action<ConditionInfo> mResultCallback;
        private readonly IToolboxHAL mHwLayer;
        /// <summary>
        /// Holds one listener per camera slot. An entry is removed after its camera gets its id and
        /// is recreated before the next camera powers on; FinishProcess disposes the entries still
        /// in the list.
        /// </summary>
        private readonly List<HardwareInterface> mCamHardwareInterfaceList = new List<HardwareInterface>();
        /// <summary>
        /// Shared by every wait in the chain. FinishProcess disposes and nulls it, so Start creates
        /// a new one when it is null, which lets the configurator be run again.
        /// </summary>
        private TimerWithStatusUpdate mTimeoutTimer;
        private FirmwareVersions mFirmwareVersions;
        private HardwareInterface mCurrentActiveHardwareInterface;
        /// <summary>
        /// Slot of the listener removed after the id step, kept so CheckForAllCamerasFinished can
        /// add a fresh listener for that slot.
        /// </summary>
        private CameraHardwareSlots mSlotToRecreate;
        /// <summary>
        /// True while a camera board initializer is running; connection events that arrive during
        /// that time are ignored until the initializer reports its result.
        /// </summary>
        private bool mInitializeInProgress = false;
        private ConfigurationSelectionData mConfigurationData;
        /// <summary>
        /// The slot currently being powered and configured. It starts at Master and is advanced by
        /// CheckForAllCamerasFinished.
        /// </summary>
        private CameraHardwareSlots mCurrentTargetHardwareSlot;
        /// <summary>
        /// Wraps the interface of the camera that finished initializing. It lives from the
        /// initializer's result until the result of the id command disposes it.
        /// </summary>
        private CameraHW mConnectedCameraHw;

        public event Action<string> StatusUpdated;

        #endregion

        public Configurator(IToolboxHAL hwLayer,
                            ConfigurationSelectionData config)
        {
            mConfigurationData = config;
            mHwLayer = hwLayer;
            mTimeoutTimer = new TimerWithStatusUpdate();
            mFirmwareVersions = new FirmwareVersions();
            mCurrentTargetHardwareSlot = CameraHardwareSlots.Master;
        }

        #region Public Interface

        /// <summary>
        /// Resets the run state and starts the chain; the outcome arrives later, through callback.
        /// </summary>
        public void Start(Action<ConditionInfo> callback)
        {
            Log.Write("Starting configurator");
            mResultCallback = callback;
            mInitializeInProgress = false;
            mCurrentTargetHardwareSlot = CameraHardwareSlots.Master;
            if (mTimeoutTimer == null)
                mTimeoutTimer = new TimerWithStatusUpdate();

            // first things first, dispose of all cameras
            // this will initiate a shutdown in the pic etc
            DisposeCameras();
        }

        #endregion

        #region Private Methods

        private void FinishProcess(ConditionInfo result)
        {
            if (mTimeoutTimer != null)
            {
                mTimeoutTimer.Dispose();
                mTimeoutTimer = null;
            }

            foreach (var hwi in mCamHardwareInterfaceList)
            {
                hwi.Dispose();
            }

            if (StatusUpdated != null)
                StatusUpdated.Invoke(result.Condition.ToString());

            if (mResultCallback != null)
                mResultCallback(result);
        }

        private void DisposeCameras()
        {
            Log.Write("Disposing active camera set");

            if (StatusUpdated != null)
                StatusUpdated.Invoke("*Disconnecting cameras");

            // The result of this shutdown is only logged; OnDisposeCamerasResult powers off all
            // cameras whatever the result was.
            mHwLayer.ShutoffCameras(OnDisposeCamerasResult);
        }

        private void OnDisposeCamerasResult(CommandResults result)
        {
            Log.Write(result);
            TurnOffAllCameras();
        }

        private void TurnOffAllCameras()
        {
            Log.Write("Turning off all cameras. ");

            if (StatusUpdated != null)
                StatusUpdated.Invoke("*Turning off all cameras");

            mHwLayer.CameraPowerControllerInterface.SendCommandToDevice(
                new SetCameraPowerStateCommand(
                    false,
                    OnTurnOffAllCamerasResult));
        }

        private void OnTurnOffAllCamerasResult(CommandResults result)
        {
            if (StatusUpdated != null)
                StatusUpdated.Invoke(result.ToString());

            // A failed power-off ends the run at once. On success, the fixed 8 second timer must
            // expire before the listeners are opened, and its ticks are passed on as status text.
            if (result == CommandResults.Success)
            {
                var waitTimeInSeconds = 8;
                Log.Write(String.Format("Waiting {0} seconds for power to settle.", waitTimeInSeconds));
                mTimeoutTimer.StartTimer(waitTimeInSeconds, "*Waiting for power off to settle", m =>
                    {
                        if (StatusUpdated != null)
                            StatusUpdated.Invoke(m);
                    }, 
                    OnPowerOffWaitExpired);
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.LockBoardPowerDownAllCamerasFailure,
                    ConditionLocations.Configurator,
                    null));
            }
        }

        private void OnPowerOffWaitExpired()
        {
            ListenToAllCameraSlots();
        }

        private void ListenToAllCameraSlots()
        {
            // Enum.GetValues yields every declared slot, so one listener is opened per slot,
            // including slots beyond NumCameras.
            var camSlots = Enum.GetValues(typeof (CameraHardwareSlots));
            foreach (CameraHardwareSlots slot in camSlots)
            {
                InitCameraSlotListener(slot);
            }

            // The listeners are started before any power is applied, so the connection event of
            // the powered camera has a listener to reach.
            TurnOnCurrentCamera();
        }

        private void InitCameraSlotListener(CameraHardwareSlots slot)
        {
            var hwi = new HardwareInterface(slot);
            hwi.ConnectionChangedEvent += OnCameraHwConnectionChangedEvent;
            hwi.StartConnecting();
            mCamHardwareInterfaceList.Add(hwi);
        }

        private void TurnOnCurrentCamera()
        {
            // The timer starts before the power-on command, so a camera that does not connect
            // within 10 seconds ends the run with UsbCommunicationsFailed.
            var waitTimeInSeconds = 10;

            Log.Write(String.Format("Waiting {0} seconds for camera {1} to connect", waitTimeInSeconds, (int)mCurrentTargetHardwareSlot));

            mTimeoutTimer.StartTimer(waitTimeInSeconds, String.Format("*Waiting for camera {0} to connect", (int)mCurrentTargetHardwareSlot),
                m =>
                {
                    if (StatusUpdated != null)
                        StatusUpdated.Invoke(m);
                },
                OnCameraConnectWaitExpired);

            mHwLayer.CameraPowerControllerInterface.SendCommandToDevice(
                new SetCameraPowerStateCommand(
                    mConfigurationData.CameraConfig,
                    mCurrentTargetHardwareSlot,
                    true,
                    OnTurnOnCurrentCameraResult));
        }

        private void OnCameraConnectWaitExpired()
        {
            FinishProcess(new ConditionInfo(ConditionCodes.UsbCommunicationsFailed,
                                            ConditionLocations.ConfiguratorCameraPowerOn,
                                            mCurrentTargetHardwareSlot.ToString()));
        }

        private void OnTurnOnCurrentCameraResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                // we are waiting for the connection event to trigger the next stage
                // this will happen when the usb devices start enumerating
            }
            else
            {
                // A rejected power-on stops the connect timer first, so OnCameraConnectWaitExpired
                // cannot report a second result after FinishProcess.
                mTimeoutTimer.StopTimer();

                if (StatusUpdated != null)
                    StatusUpdated.Invoke(result.ToString());

                FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError,
                                                ConditionLocations.ConfiguratorCameraPowerOn,
                                                mCurrentTargetHardwareSlot.ToString()));
            }
        }

        private void OnCameraHwConnectionChangedEvent(object sender, bool isConnected)
        {
            // Disconnect events are ignored, and so are connections that arrive while an
            // initializer runs. The first listener to report a connection is taken as the powered
            // camera, and its sender becomes the active interface.
            if (isConnected && !mInitializeInProgress)
            {
                mTimeoutTimer.StopTimer();

                mInitializeInProgress = true; // flag to make sure we don't get multiple connected events

                mCurrentActiveHardwareInterface = sender as HardwareInterface;
                var initializer = new CameraBoard.Initializer(mFirmwareVersions, mCurrentActiveHardwareInterface, 20);
                initializer.StatusUpdatedAlt += OnCameraInitializerStatusUpdated;
                initializer.Start(OnCameraInitializationResult);
            }
        }

        private void OnCameraInitializerStatusUpdated(string status, CameraHardwareSlots sender)
        {
            if (StatusUpdated != null)
                StatusUpdated.Invoke(status);
        }

        private void OnCameraInitializationResult(ConditionInfo result, CameraBoard.Initializer sender)
        {
            // Clearing the flag here lets the next camera's connection event start a new
            // initializer. The initializer is unhooked and disposed before its result is checked,
            // and its interface and assigned slot are kept in a CameraHW for the commands that
            // follow.
            mInitializeInProgress = false;
            sender.StatusUpdatedAlt -= OnCameraInitializerStatusUpdated;
            mConnectedCameraHw = new CameraHW(sender.HardwareInterface, (int)sender.AssignedCameraSlot);
            sender.Dispose();
            if (result.Condition == ConditionCodes.Success)
            {
                SendSystemConfigToConnectedCamera();
            }
            else
            {
                FinishProcess(new ConditionInfo(result.Condition, ConditionLocations.ConfiguratorCameraInit, null));
            }
        }

        /// <summary>
        /// Sends the camera count, drawer count and drawer positions from the configuration; on
        /// success the chain goes on to SendCameraIdToConnectedCamera.
        /// </summary>
        private void SendSystemConfigToConnectedCamera()
        {
            if (StatusUpdated != null)
                StatusUpdated.Invoke(String.Format("Sending system config to {0}", mCurrentTargetHardwareSlot));

            mConnectedCameraHw.SendCommandToDevice(new SetCameraSystemConfigCommand(
                mConfigurationData.NumCameras,
                mConfigurationData.NumDrawers,
                mConfigurationData.DrawerPositionsOneIndexed,
                OnSendSystemConfigToConnectedCameraResult));
        }

        private void OnSendSystemConfigToConnectedCameraResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                SendCameraIdToConnectedCamera();
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.ConfiguratorCameraInit, null));
            }
        }

        private void SendCameraIdToConnectedCamera()
        {
            if (StatusUpdated != null)
                StatusUpdated.Invoke(String.Format("Sending camera id to {0}", mCurrentTargetHardwareSlot));

            // The id sent is the target slot, so the camera that connected is given the identity
            // of the slot that was powered.
            mConnectedCameraHw.SendCommandToDevice(new SetCameraIdCommand(mCurrentTargetHardwareSlot, 0, OnSendCameraIdToConnectedCameraResult));
        }

        private void OnSendCameraIdToConnectedCameraResult(CommandResults result)
        {
            // The cleanup runs before the result is checked. On both success and failure the
            // active listener leaves the list and the CameraHW is released; on success the slot's
            // listener is reopened later from mSlotToRecreate.
            mSlotToRecreate = mCurrentActiveHardwareInterface.CameraSlot;

            mCamHardwareInterfaceList.Remove(mCurrentActiveHardwareInterface);

            mConnectedCameraHw.Dispose();
            mConnectedCameraHw = null;

            if (result == CommandResults.Success)
            {
                TurnOffCurrentCamera();
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.ConfiguratorSetCameraId, null));
            }
        }

        private void TurnOffCurrentCamera()
        {
            if (StatusUpdated != null)
                StatusUpdated.Invoke(String.Format("Turning off camera {0}", (int)mCurrentTargetHardwareSlot));

            mHwLayer.CameraPowerControllerInterface.SendCommandToDevice(
                new SetCameraPowerStateCommand(mConfigurationData.CameraConfig,
                        mCurrentTargetHardwareSlot, false, OnTurnOffCurrentCameraResult));
        }

        private void OnTurnOffCurrentCameraResult(CommandResults result)
        {
            // As after powering off all cameras, a successful single power-off waits 8 seconds
            // before CheckForAllCamerasFinished runs.
            if (result == CommandResults.Success)
            {
                var waitTimeInSeconds = 8;
                mTimeoutTimer.StartTimer(waitTimeInSeconds, "Waiting for power to settle",
                    m =>
                    {
                        if (StatusUpdated != null)
                            StatusUpdated.Invoke(m);
                    },
                    OnSinglePowerOffWaitExpired);
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.ConfiguratorCameraPowerOff, null));
            }
        }

        private void OnSinglePowerOffWaitExpired()
        {
            CheckForAllCamerasFinished();
        }

        private void CheckForAllCamerasFinished()
        {
            // Caboose is the target that follows the last numbered camera, so finishing it ends
            // the run with Success.
            if (mCurrentTargetHardwareSlot == CameraHardwareSlots.Caboose)
            {
                FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Configurator, null));
            }
            else
            {
                InitCameraSlotListener(mSlotToRecreate);

                // The slot whose int value equals NumCameras - 1 is followed by Caboose; any other
                // slot is followed by the next enum value. With NumCameras 3, a target of value 1
                // moves to 2, and a target of value 2 moves to Caboose.
                if ((int)mCurrentTargetHardwareSlot == mConfigurationData.NumCameras - 1)
                {
                    mCurrentTargetHardwareSlot = CameraHardwareSlots.Caboose;
                }
                else
                {
                    mCurrentTargetHardwareSlot += 1;
                }

                TurnOnCurrentCamera();
            }
        }

        #endregion
    }
}
