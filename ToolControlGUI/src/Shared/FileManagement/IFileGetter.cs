using System.IO;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Expresses the concept of a request for a file from the service
    /// </summary>
    /// <remarks>
    /// These are used by the GetServiceFilePopup, which is how images and licenses
    /// get sent down
    /// </remarks>
    public interface IFileGetter
    {
        /// <summary>
        /// Connection used for getting the file from the service
        /// </summary>
        IFileStreamService StreamInterface { get; }

        /// <summary>
        /// Information about the file being sent
        /// </summary>
        WcfFileTransferRequest FileInfo { get; }

        /// <summary>
        /// Indicates if the incoming file is an archive
        /// </summary>
        bool ExtractFromZip { get; }

        /// <summary>
        /// When true, the service copy is assumed to be newer and will never be overwritten
        /// </summary>
        /// <remarks>
        /// Used when products want to fetch the updated, but latest, version of a file
        /// </remarks>
        bool ForceServiceUpdate { get; }

        /// <summary>
        /// Saves locally even in situations where local files aren't supported
        /// </summary>
        bool LocalSaveOverride { get; }

        /// <summary>
        /// Copies the file to a stream and preps to allow for a live file
        /// </summary>
        Stream GetStream();

        /// <summary>
        /// Manages the processing of getting the file
        /// </summary>
        /// <param name="theStream">The incoming file to get read from</param>
        /// <remarks>
        /// Responsible for either binary deserialization,archive extraction, or just copying to
        /// a file, depending on the implementation of the IFileGetter
        /// </remarks>
        void ProcessStream(Stream theStream);

        /// <summary>
        /// Provides a means to clean up what the get file functionality general does
        /// at the end of the TransferStream messages
        /// </summary>
        /// <remarks>
        /// Responsible for closing the stream and deleting temp files, if necessary
        /// </remarks>
        void Cleanup();
    }
}
