using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Used to manage a file push to the service in a responsive manner
    /// </summary>
    public interface IFilePusher
    {
        /// <summary>
        /// Path to the file that needs to get pushed
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Connection used for getting the file from the service
        /// For service connections those get blocked during upload
        /// </summary>
        IFileStreamService StreamInterface { get; }

        /// <summary>
        /// Information about the file being pushed
        /// </summary>
        /// <remarks>
        /// On return from Push indicates status of the attempt to pushed
        /// </remarks>
        WcfFileTransferRequest FileInfo { get; }

        /// <summary>
        /// Opens the file to push and pretends it's from a service connection, instead of a client connection
        /// </summary>
        /// <returns>A stream of the file to push</returns>
        Stream GetStream();

        /// <summary>
        /// Manages the task of pushing the file to one of 3 destinations
        /// Local device, Local device to BSC, or Local device to BSC to server
        /// </summary>
        void Push();
    }
}
