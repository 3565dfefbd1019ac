/*
 * Holds the toolbox's hardware interfaces, which the Initializer returned by GetInitializer fills
 * in, and runs two callback-chained teardown sequences. Shutdown sends a powerdown mode command,
 * then PullThePlugIfNeeded sends either a power-off or a reboot command, and
 * FinishDisposeInternalHardware finally disposes the mode interface, the cameras and the power
 * controller before calling the stored callback. ShutoffCameras sends the same powerdown command
 * but disposes only the camera set. Each step runs as the completion callback of the previous
 * command, so the timeout and callbacks are kept in fields, and a second call before the first
 * finishes overwrites them.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlDevice.Hardware.LockStatus;
using ToolControlDevice.Hardware.LockBoard_PI;

using ToolControlHardware.Communication.Commands;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class HwAbstractionLayer : IToolboxHAL, IToolboxHalBatteryControlBoard, IHalLockBoard, IHalLockBoard_PI
    {
        #region Fields

        /// <summary>
        /// Stored so the last step of each asynchronous chain can report back; each Shutdown or
        /// ShutoffCameras call replaces the previous value.
        /// </summary>
        private Action<CommandResults> mDisposeCallback;
        private Action<CommandResults> mShutoffCamerasCallback;

        /// <summary>
        /// Read later by PullThePlugIfNeeded, which runs as the powerdown command's callback rather
        /// than inside Shutdown.
        /// </summary>
        private int mRemovePowerAtShutdownTimeout = 0;

        #endregion

        #region IToolboxHAL Implementation

        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters, WcfConfig deviceConfig)
        {
            // The Initializer gets this instance as its build target and assigns the interface
            // properties below while it runs.
            return new Initializer(this, deviceParameters, deviceConfig);
        }
        #region Dispose

        /// <summary>
        /// Dispose hardware.
        /// </summary>
        /// <param name="removePowerSeconds">
        /// Specify an amount of time in seconds to wait before pulling the plug on the board.
        /// Specify 0 or less to not pull the power.
        /// </param>
        /// <param name="callback">Callback when done</param>
        public void Shutdown(int removePowerSeconds, Action<CommandResults> callback)
        {
            // Both values must be stored before the command is sent, because the command may
            // complete and call PullThePlugIfNeeded at any point after that.
            mRemovePowerAtShutdownTimeout = removePowerSeconds;
            mDisposeCallback = callback;

            if(SetSystemModeInterface != null)
            {   
                //change lock board system mode first
                SetSystemModeInterface.SendCommandToDevice(
                    new SetSystemModeCommand(SystemModes.Powerdown, PullThePlugIfNeeded));
            }
            else
            {
                //go straight to finish dispose
                Log.Write(Log.Type.CLIENT_WARNING,
                    "No SetSystemModeInterface to send powerdown command, starting hard shutdown");
                // Without a mode interface this passes Success, so the chain continues as if
                // powerdown had worked.
                PullThePlugIfNeeded(CommandResults.Success);
            }
        }

        /// <summary>
        /// Asks the system power controller to remove power if a timeout was given,
        /// otherwise reboots the Lock Board, otherwise finishes disposing right away.
        /// </summary>
        /// <param name="result">result of set system mode</param>
        private void PullThePlugIfNeeded(CommandResults result)
        {   
            // Example: Shutdown(30, cb) with a power controller present sends PowerOffCommand(30,
            // ...); Shutdown(0, cb) skips to the reboot branch. In the first two branches the
            // final callback gets the new command's result, not the powerdown result.
            if ((this.mRemovePowerAtShutdownTimeout > 0)
                && (this.SystemPowerControllerInterface != null))
            {
                Log.Write($"Telling system power controller to remove power in {this.mRemovePowerAtShutdownTimeout} seconds");
                SystemPowerControllerInterface.SendCommandToDevice(new PowerOffCommand(this.mRemovePowerAtShutdownTimeout, OnPlugPullCommandResponse));
            }
            else if (this.SetSystemModeInterface != null)
            {
                // did not remove power, next step is to reboot the lock board which we talk
                // via the SetSystemModeInterface class
                Common.Log.Write("Not powering down ... reboot the Lock Board via the SetSystemModeInterface");
                this.SetSystemModeInterface.SendCommandToDevice(new RebootCommand(this.OnRebootCommandResponse));
            }
            else
            {
                Log.Write(Log.Type.CLIENT_WARNING, "Not powering down and no SetSystemModeInterface to send RebootCommand, just dispose");

                FinishDisposeInternalHardware(result);
            }
        }

        private void OnRebootCommandResponse(CommandResults result)
        {
            this.FinishDisposeInternalHardware(result);
        }

        private void OnPlugPullCommandResponse(CommandResults result)
        {
            this.FinishDisposeInternalHardware(result);
        }

        /// <summary>
        /// Single end point of the Shutdown chain, reached after a power-off response, a reboot
        /// response, or directly when neither command can be sent.
        /// </summary>
        private void FinishDisposeInternalHardware(CommandResults result)
        {
            // dispose set system mode first since other objects depend on it
            if (SetSystemModeInterface != null)
            {
                SetSystemModeInterface.Dispose();
                // Nulling makes later SendSetSystemMode calls take the error branch and stops a
                // repeated dispose from touching the disposed object.
                SetSystemModeInterface = null;
            }

            // Cameras already released by ShutoffCameras are skipped here, because
            // DisposeCameraSet leaves CameraSetInterface null.
            DisposeCameraSet();
            DisposeBattery();

            mDisposeCallback?.Invoke(result);
        }

        private void DisposeBattery()
        {
            if (SystemPowerControllerInterface != null)
            {
                SystemPowerControllerInterface.Dispose();
                SystemPowerControllerInterface = null;
            }
        }

        #endregion

        public List<CameraCalibrationData> CameraCalibrationDataSet { get; set; }

        #region ICameraSetManager Implementation

        public IEnumerable<IHardwareCommandExecuter> CameraSetInterface { get; set; }

        /// <summary>
        /// Unlike Shutdown, this leaves the mode interface and the power controller alive, so
        /// system mode commands still work afterwards.
        /// </summary>
        public void ShutoffCameras(Action<CommandResults> callback)
        {
            //change to shutdown mode, callback intercepted to trigger dispose
            mShutoffCamerasCallback = callback;

            if (this.SetSystemModeInterface != null)
            {
                //change camera system mode first
                this.SetSystemModeInterface.SendCommandToDevice(
                    new SetSystemModeCommand(SystemModes.Powerdown, this.OnStartCameraShutoffResponse));
            }
            else
            {
                //change straight to OnCameraShutoffResponse()
                Log.Write(Log.Type.CLIENT_WARNING,
                    "No SetSystemModeInterface to send powerdown command, skipping to response");
                this.OnStartCameraShutoffResponse(CommandResults.Success);
            }
        }

        /// <summary>
        /// Receives the powerdown command's result, or Success when there was no mode interface;
        /// cameras are disposed whatever the result is.
        /// </summary>
        private void OnStartCameraShutoffResponse(CommandResults result)
        {
            //power down this instance
            this.DisposeCameraSet();

            //invoke original callback
            this.mShutoffCamerasCallback?.Invoke(result);
        }

        private void DisposeCameraSet()
        {
            if (CameraSetInterface != null)
            {
                foreach (var cam in CameraSetInterface)
                {
                    cam.Dispose();
                }

                // Nulling the set makes a second call a no-op.
                CameraSetInterface = null;
            }
        }

        #endregion

        public IHardwareCommandExecuter SetSystemModeInterface { get; set; }

        #region ISystemModeManager Implementation

        public void SetSystemModeManaged(IDeviceChangeStateTransitionHelper helper)
        {
            helper.ChangeState(this);
        }

        /// <summary>
        /// The Initializer uses this to put cameras into MaintenanceLocked and then back to Idle
        /// while it corrects camera settings.
        /// </summary>
        public void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback)
        {
            if (SetSystemModeInterface != null)
            {
                Common.Log.Write($"Setting system mode to {newMode}");
                //send command to board
                SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(newMode, callback));
            }
            else
            {
                //back out
                Common.Log.Write(Log.Type.CLIENT_ERROR, $"Cannot set system mode to {newMode} because interface is null.  Invoking callback with error.");
                // Runs synchronously, so the caller's callback may fire before this method
                // returns.
                callback?.Invoke(CommandResults.FatalError);
            }
        }

        #endregion

        public IHardwareCommandExecuter CameraPowerControllerInterface { get; set; }

        /// <summary>
        /// Shutdown sends the power-off command to this interface, and DisposeBattery disposes it.
        /// </summary>
        public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; } // and Battery Power

        public IBatteryStatusProvider BatteryStatusInterface { get; set; }

        public IStitchedImageSetProvider StichedImageProvider { get; set; }

        public IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; set; }

        public IToolDetectionSummaryEventProvider ToolDetectEventProvider { get; set; }

        public ILockStatusProvider LockStatusInterface { get; set; }

        public bool SupportsSetSystemMode { get; set; }


        #endregion
    }
}
