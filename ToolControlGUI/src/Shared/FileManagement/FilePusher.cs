using System.IO;
using System.ServiceModel;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Utility operations for the "put" process.
    /// </summary>
    public static class FilePusher
    {
        // central location for executing push
        /// <summary>
        /// Global point of entry.
        /// </summary>
        public static void ExecutePusher(IFilePusher pusher)
        {
            // WCF faults from the push are turned into ToolControl exceptions.
            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
            {
                // perform operation
                Common.Log.Write($"Pushing {pusher.FilePath} to service for {pusher.FileInfo.LogInfo()}");

                // The cast requires StreamInterface to be a WCF channel. The scope ties the
                // context set below to this push call.
                using (new OperationContextScope((IContextChannel)pusher.StreamInterface))
                {
                    // The stream is disposed after PushFile returns, whether it succeeds or
                    // throws.
                    using (var Input = pusher.GetStream())
                    {
                        // add request info to context
                        GenericContext<WcfFileTransferRequest>.Current =
                            new GenericContext<WcfFileTransferRequest>(pusher.FileInfo);

                        // The request info must be in the context before this call so it travels
                        // with the file stream.
                        pusher.StreamInterface.PushFile(Input);
                    }   
                }
            });
        }

        /// <summary>
        /// Default file opener.
        /// </summary>
        public static Stream GetFileStream(string filePath)
        {
            // FileShare.Read lets other readers open the file during the upload.
            return File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
