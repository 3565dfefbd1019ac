/*
 * Binds one camera slot to its own socket at the configured camera IP address, using a fixed port
 * per slot. It also exposes the inherited send and receive members through IHardwareInterface.
 * StartConnecting uses the socket that the constructor hands to the base class.
 */
using System;
using System.Linq;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class HardwareInterface : HardwareSocketInterface, Interfaces.IHardwareInterface, IDisposable
    {
        public CameraHardwareSlots CameraSlot { get; }

        private const int CAMERA_SOCKET_RECEIVE_BUFFER_SIZE = 65536;

        /// <summary>
        /// Ports follow the slot: Master 50000, Slave1–Slave4 50001–50004, Caboose 50005,
        /// Unconfigured 50127. Any other slot value throws NotSupportedException before a socket is
        /// created.
        /// </summary>
        public HardwareInterface(CameraHardwareSlots slot)
            : base()
        {
            CameraSlot = slot;
            int port;
            switch (slot)
            {
                case CameraHardwareSlots.Master:
                    port = 50000;
                    break;
                case CameraHardwareSlots.Slave1:
                    port = 50001;
                    break;
                case CameraHardwareSlots.Slave2:
                    port = 50002;
                    break;
                case CameraHardwareSlots.Slave3:
                    port = 50003;
                    break;
                case CameraHardwareSlots.Slave4:
                    port = 50004;
                    break;
                case CameraHardwareSlots.Caboose:
                    port = 50005;
                    break;
                case CameraHardwareSlots.Unconfigured:
                    port = 50127;
                    break;
                default:
                    throw new NotSupportedException("Camera slot " + slot.ToString() + " not supported");
            }

            // The slot name becomes the socket's name, and each socket gets a 64 KiB receive
            // buffer.
            base.AtSocketCreated(new HardwareSocket(slot.ToString(), Properties.Settings.Default.CameraIpAddress, port, CAMERA_SOCKET_RECEIVE_BUFFER_SIZE, true));
        }

        /// <summary>
        /// Does nothing while already connected, so repeated calls leave a live connection alone.
        /// </summary>
        public override void StartConnecting()
        {
            if (!Connected)
            {
                Common.Log.Write("Accepting connection from camera " + CameraSlot.ToString());
                mHardwareSocket.StartConnecting();
            }
        }

        /// <summary>
        /// These explicit interface events forward subscriptions to this class's own events.
        /// Handlers added through the interface or through the class therefore share one invocation
        /// list.
        /// </summary>
        event Action<HardwareCommands, byte[]> Interfaces.IHardwareInterface.MessageReceived
        {
            add { this.MessageReceived += value; }
            remove { this.MessageReceived -= value; }
        }
        event Action<object, bool> Interfaces.IHardwareInterface.ConnectionChangedEvent
        {
            add { this.ConnectionChangedEvent += value; }
            remove { this.ConnectionChangedEvent -= value; }
        }
        void Interfaces.IHardwareInterface.CommandSend(HardwareCommands command, byte[] data) => this.CommandSend(command, data);
    }
}
