/*
 * Puts the toolbox into unlocked maintenance mode, then sends one hardware command to every camera
 * set interface, and reports failures through a message overlay. The work starts in the
 * constructor. The mode request goes to the HAL with a result callback, and only a Success result
 * goes on to build the command queues, so the command is not sent when the mode change fails. Each
 * result callback publishes an OverlayRequestEvent when it fails.
 */
using System.Linq;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class DebugCommandSender
    {
        private IToolboxHAL mHal;
        private Interfaces.IHardwareCommandProvider mCommand;
        private IDisplayManagerInfo mInfo;

        public DebugCommandSender(IToolboxHAL hal, Interfaces.IHardwareCommandProvider command, IDisplayManagerInfo info)
        {
            mHal = hal;
            mCommand = command;
            mInfo = info;
            SendMaintMode();
        }

        private void SendMaintMode()
        {
            mHal.SetSystemModeManaged(new ToolBoxOpenHelper(mInfo, SystemModes.MaintenanceUnlocked, OnSendMaintModeResult, false));
        }

        private void OnSendMaintModeResult(ConditionCodes result)
        {
            if (result == ConditionCodes.Success)
            {
                SendCommand();
            }
            else
            {
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("Failed to enter maintenance mode", mInfo));
            }
        }

        private void SendCommand()
        {
            // Builds one HardwareCommandQueue per camera set interface, each holding the same
            // single command provider. MultiHardwareCommandQueues then reports the combined
            // outcome to OnSendCommandCommandResult.
            MultiHardwareCommandQueues muqu = 
                new MultiHardwareCommandQueues(
                    mHal.CameraSetInterface.Select(
                        cam => new HardwareCommandQueue(
                            cam,
                            ConditionLocations.DebugCommandSender,
                            new System.Collections.Generic.List<Interfaces.IHardwareCommandProvider>() {mCommand}))
                        .ToList(),
                    OnSendCommandCommandResult);
        }

        private void OnSendCommandCommandResult(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {

            }
            else
            {
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("Failed to send command", mInfo));
            }
        }
    }
}
