using System;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Retrieves a software update package from the service
    /// </summary>
    public class UpdateFileGetter : IFileGetter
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
        public bool ExtractFromZip { get; }

        /// <inheritdoc />
        public bool LocalSaveOverride { get; }

        /// <inheritdoc />
        public bool ForceServiceUpdate { get; } = true;

        /// <summary>
        /// Constructor. 
        /// </summary>
        public UpdateFileGetter(FileTypes type, IFileStreamService streamInterface)
        {
            // Only software-update file types are accepted; others throw before any state is set.
            if (!type.IsValidSoftwareUpdateType())
            {
                throw new NotSupportedException();
            }

            StreamInterface = streamInterface;

            // Only the type is set. Each update type is downloaded by its own service operation.
            FileInfo = new WcfFileTransferRequest
            {
                Type = type
            };
        }

        /// <summary>
        /// Use this file getter to comsume the file
        /// </summary>
        public void Execute()
        {
            Common.Log.Write($"Retrieving update file type {FileInfo.Type}");
            FileGetter.ExecuteGetter(this);
        }

        /// <inheritdoc />
        public Stream GetStream()
        {
            // Each update type maps to a dedicated download call. Any type added to the valid set
            // needs a case here or it throws.
            switch (FileInfo.Type)
            {
                case FileTypes.UpdateAdminClient:
                    return StreamInterface.DownloadAdminUpdate();
                case FileTypes.UpdateAdminClientLocalUser:
                    return StreamInterface.DownloadAdminUpdateLocalUser();
                case FileTypes.UpdateDevice:
                    return StreamInterface.DownloadDeviceUpdate();
                case FileTypes.UpdateToolCrib:
                    return StreamInterface.DownloadToolCribUpdate();
                case FileTypes.UpdateKiosk:
                    return StreamInterface.DownloadKioskUpdate();
                case FileTypes.UpdatePortal:
                    return StreamInterface.DownloadPortalUpdate();
                default:
                    throw new NotSupportedException();
            }
        }

        // rely on outer class to use the results of the stream 
        /// <inheritdoc />
        public void ProcessStream(Stream theStream)
        {
        }

        /// <inheritdoc />
        public void Cleanup()
        {
        }
    }
}
