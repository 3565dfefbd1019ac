/*
 * Builds the two-byte SetCameraPowerState payload: the power mode first, then a target byte. The
 * target is either one camera's slot remapped for the system configuration, or the fixed 0xFF that
 * the other two constructors send.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using static ToolControlHardware.Communication.Commands.SetCameraPowerStateDataFields;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCameraPowerStateCommand : AbstractCommandProvider
    {
        public SetCameraPowerStateCommand(CameraSystemConfigurations systemConfiguration, 
            CameraHardwareSlots camSlot, bool isOn, Action<CommandResults> callback) :
                base(HardwareCommands.SetCameraPowerState, callback, true)
        {
            mPayload = new byte[] { (byte)(isOn ? SetCameraPowerStateMode.On : SetCameraPowerStateMode.Off),
                MapCameraNumberToPowerCommand(camSlot, systemConfiguration)};
        }

        public SetCameraPowerStateCommand(bool isOn, Action<CommandResults> callback) :
               base(HardwareCommands.SetCameraPowerState, callback, true)
        {
            mPayload = new byte[] { (byte)(isOn ? SetCameraPowerStateMode.On : SetCameraPowerStateMode.Off), 0xFF};
        }

        /// <summary>
        /// Accepts any SetCameraPowerStateMode value directly, not only On or Off.
        /// </summary>
        public SetCameraPowerStateCommand(SetCameraPowerStateMode mode, Action<CommandResults> callback) :
           base(HardwareCommands.SetCameraPowerState, callback, true)
        {
            mPayload = new byte[] { (byte)mode, 0xFF };
        }

        private byte MapCameraNumberToPowerCommand(CameraHardwareSlots camSlot, CameraSystemConfigurations cameraConfiguration)
        {
            CameraHardwareSlots slot;
            // In a six-camera system, each slot shifts to the one before it in the order Master,
            // Slave1 to Slave4, Caboose, wrapping at the start: Slave1 becomes Master, and Master
            // becomes Caboose.
            if (cameraConfiguration == CameraSystemConfigurations.SixCameraSystem)
            {
                switch (camSlot)
                {
                    case CameraHardwareSlots.Master:
                        slot = CameraHardwareSlots.Caboose;
                        break;
                    case CameraHardwareSlots.Slave1:
                        slot = CameraHardwareSlots.Master;
                        break;
                    case CameraHardwareSlots.Slave2:
                        slot = CameraHardwareSlots.Slave1;
                        break;
                    case CameraHardwareSlots.Slave3:
                        slot = CameraHardwareSlots.Slave2;
                        break;
                    case CameraHardwareSlots.Slave4:
                        slot = CameraHardwareSlots.Slave3;
                        break;
                    case CameraHardwareSlots.Caboose:
                        slot = CameraHardwareSlots.Slave4;
                        break;
                    default:
                        // Any other slot, such as Unconfigured, throws NotSupportedException out
                        // of the constructor.
                        throw new NotSupportedException("CameraHardwareSlot " + camSlot.ToString() + " not defined");
                }
            }
            else if (cameraConfiguration == CameraSystemConfigurations.FourCameraSystem)
            {
                // In a four-camera system only Caboose moves, to Slave3; every other slot is sent
                // as its own value.
                if(camSlot == CameraHardwareSlots.Caboose)
                {
                    slot = CameraHardwareSlots.Slave3;
                }
                else
                {
                    slot = camSlot;
                }
            }
            else
            {
                // Configurations other than the six- and four-camera systems throw.
                throw new NotSupportedException("CameraConfiguration " + cameraConfiguration.ToString() + " not supported");
            }
            // The payload byte is the mapped slot's enum value.
            return (byte)slot;
        }
    }
}
