using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Vanilla file pusher
    /// </summary>
    public class BaseFilePusher : IFilePusher
    {
        /// <inheritdoc />
        public string FilePath { get; }

        /// <inheritdoc />
        public IFileStreamService StreamInterface { get; }

        /// <inheritdoc />
        public WcfFileTransferRequest FileInfo { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BaseFilePusher(WcfFileTransferRequest fileInfo, string filePath, IFileStreamService streamInterface)
        {
            // The path is only opened when Push runs, not here.
            StreamInterface = streamInterface;
            FilePath = filePath;
            FileInfo = fileInfo;
        }

        /// <summary>
        /// Entry point for pusher
        /// </summary>
        public void Push()
        {
            // Opens the file, attaches FileInfo to the call context and streams the file to the
            // service.
            FilePusher.ExecutePusher(this);
        }

        /// <summary>
        /// Allows for sub-classing with special file-opening needs (i.e. database locking)
        /// </summary>
        public Stream GetStream()
        {
            // Opens the file read-only and shares it with other readers.
            return FilePusher.GetFileStream(FilePath);
        }
    }
}
