using System;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlDevice.Hardware.LockBoard
{
    /// <summary>
    /// The lock board's link: like the cameras it connects in to this computer on the hardware
    /// network's address, on the port after the cameras' (50000-50005). No board here confirms the
    /// port.
    /// </summary>
    public class HardwareInterface : HardwareSocketInterface, Interfaces.IHardwareInterface, IDisposable
    {
        public const int LOCK_BOARD_PORT = 50006;

        private const int LOCK_BOARD_SOCKET_RECEIVE_BUFFER_SIZE = 4096;

        public HardwareInterface()
        {
            AtSocketCreated(new HardwareSocket("LockBoard", Properties.Settings.Default.CameraIpAddress, LOCK_BOARD_PORT,
                LOCK_BOARD_SOCKET_RECEIVE_BUFFER_SIZE, true));
        }

        /// <summary>
        /// Does nothing if already connected, so repeated calls do not restart the socket.
        /// </summary>
        public override void StartConnecting()
        {
            if (!Connected)
            {
                Common.Log.Write("Accepting connection from lock board");
                mHardwareSocket.StartConnecting();
            }
        }
    }
}
