using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Fetches the badge scanner config file of the given timestamp. Local copies may be used
    /// because ForceServiceUpdate is false.
    /// </summary>
    public class BadgeScannerConfigFileGetter : IFileGetter
    {
        /// <summary>
        /// The Wcf pipe we will use to pull the file
        /// </summary>
        public IFileStreamService StreamInterface { get; }

        /// <summary>
        /// Our file info 
        /// </summary>
        public WcfFileTransferRequest FileInfo { get; internal set; }

        /// <inheritdoc />
        public bool ExtractFromZip => false;

        /// <inheritdoc />
        public bool ForceServiceUpdate => false;

        /// <inheritdoc />
        public bool LocalSaveOverride => false;

        /// <summary>
        /// Constructor. 
        /// </summary>
        public BadgeScannerConfigFileGetter(WcfBadgeScannerFormat formatInfo, IFileStreamService streamInterface)
        {
            StreamInterface = streamInterface;

            // The request is identified by file type plus the format's config timestamp.
            FileInfo = new WcfFileTransferRequest
            {
                Type = FileTypes.BadgeScannerConfig,
                StartTime = formatInfo.ConfigFileTimeStamp
            };
        }

        /// <summary>
        /// Use this file getter to comsume the file
        /// </summary>
        public void Execute()
        {
            Common.Log.Write("Retrieving badge scanner config file");
            // ExecuteGetter reads an existing local copy if there is one, otherwise it pulls the
            // file from the service and saves it.
            FileGetter.ExecuteGetter(this);
        }

        /// <inheritdoc />
        public void Cleanup()
        {
        }

        /// <inheritdoc />
        public Stream GetStream()
        {
            // Used in place of the generic PullFile fallback; both request the same FileInfo.
            return StreamInterface.PullFile(FileInfo);
        }

        // rely on outer class to use the results of the stream 
        /// <inheritdoc />
        public void ProcessStream(Stream theStream)
        {
        }
    }
}
