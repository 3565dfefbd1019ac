using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ToolControlOperations.FileTransfer
{
    /// <summary>
    /// Saves a file that arrives as a stream where its FileTransferInfo says: in its folder under its
    /// name, unpacked first when the stream is a zipped stream, giving up after its timeout. The
    /// callbacks are optional; without a failure callback an error goes to the caller.
    /// </summary>
    public class FileReceiver
    {
        private readonly FileTransferInfo mTransferInfo;
        private readonly Action<FileTransferInfo> mStartedCallback;
        private readonly Action<FileTransferInfo> mFinishedCallback;
        private readonly Action<FileTransferInfo, Exception> mFailedCallback;

        public FileReceiver(FileTransferInfo transferInfo, Action<FileTransferInfo> startedCallback, Action<FileTransferInfo> finishedCallback, Action<FileTransferInfo, Exception> failedCallback)
        {
            mTransferInfo = transferInfo;
            mStartedCallback = startedCallback;
            mFinishedCallback = finishedCallback;
            mFailedCallback = failedCallback;
        }

        public void Push(Stream theStream)
        {
            mStartedCallback?.Invoke(mTransferInfo);
            try
            {
                Directory.CreateDirectory(mTransferInfo.FileDirectoryPath);
                string filePath = Path.Combine(mTransferInfo.FileDirectoryPath, mTransferInfo.FileName);
                if (mTransferInfo.ExtractFromZip)
                {
                    // A zipped stream holds the one file's bytes as its single entry.
                    using (var zippedStream = new ZipArchive(theStream, ZipArchiveMode.Read, leaveOpen: true))
                    using (var entryStream = zippedStream.Entries.First().Open())
                    {
                        StreamSaving.SaveStreamToFileWithTimeout(entryStream, filePath, mTransferInfo.TimeoutMillisecs);
                    }
                }
                else
                {
                    StreamSaving.SaveStreamToFileWithTimeout(theStream, filePath, mTransferInfo.TimeoutMillisecs);
                }
            }
            catch (Exception e) when (mFailedCallback != null)
            {
                mFailedCallback(mTransferInfo, e);
                return;
            }
            mFinishedCallback?.Invoke(mTransferInfo);
        }
    }
}
