/*
 * Holds an immutable shutdown request: the mode, the requesting source, an optional update version
 * and file type, whether to skip waiting for logout, and a completion callback. All three public
 * constructors pass their values to the private one. Only the overload that takes a file type sets
 * SoftwareUpdateFileType, and that overload always uses mode SoftwareUpdate. LogInfo formats the
 * request for logging.
 */
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.Devices
{
    public class ShutdownRequestInfo
    {
        public ShutdownTypes ShutdownMode { get; }
        public string SoftwareUpdateVersion { get; }
        public FileTypes? SoftwareUpdateFileType { get; }
        public string SourceName { get; }
        public bool DoNotWaitForLogout { get; }

        public System.Action ShutdownCompleteCallback { get; }

        /// <summary>
        /// A plain request of any mode, with no version and no file type.
        /// </summary>
        public ShutdownRequestInfo(ShutdownTypes mode, string sourceName, bool doNotWaitForLogout = false, System.Action shutdownCompleteCallback = null) :
            this(mode, sourceName, null, null, doNotWaitForLogout, shutdownCompleteCallback)
        {
        }

        /// <summary>
        /// A request of any mode that names the software version to install (or null), as the
        /// update, repair and crib requests give it; the file type stays null.
        /// </summary>
        public ShutdownRequestInfo(ShutdownTypes mode, string sourceName, string softwareUpdateVersion) :
            this(mode, sourceName, softwareUpdateVersion, null, false, null)
        {
        }

        /// <summary>
        /// Always creates a SoftwareUpdate request with DoNotWaitForLogout false and the file type
        /// set.
        /// </summary>
        public ShutdownRequestInfo(string sourceName, string softwareUpdateVersion, FileTypes updateFileType, System.Action shutdownCompleteCallback = null) : this(ShutdownTypes.SoftwareUpdate, sourceName, softwareUpdateVersion, updateFileType, false, shutdownCompleteCallback)
        {
        }

        /// <summary>
        /// Every public overload ends here. The file type stays null unless it comes from the
        /// SoftwareUpdate overload.
        /// </summary>
        private ShutdownRequestInfo(ShutdownTypes mode, string sourceName, string softwareUpdateVersion, FileTypes? updateFileType, bool doNotWaitForLogout, System.Action shutdownCompleteCallback)
        {
            ShutdownMode = mode;
            SourceName = sourceName;
            SoftwareUpdateVersion = softwareUpdateVersion;
            DoNotWaitForLogout = doNotWaitForLogout;
            ShutdownCompleteCallback = shutdownCompleteCallback;

            SoftwareUpdateFileType = updateFileType;
        }

        /// <summary>
        /// Provide summary log of shutdown parameters.
        /// </summary>
        public string LogInfo()
        {
            // A null version prints as an empty field, which leaves two commas in a row. The file
            // type and the callback are not logged.
            return $"Shutdown request {ShutdownMode} from {SourceName}, {SoftwareUpdateVersion ?? string.Empty}, DoNotWaitForLogout={DoNotWaitForLogout}";
        }
    }
}
