/*
 * Holds an immutable description of one file transfer, fixed at construction: a bare file name, a
 * target folder, a zip-extraction flag and a timeout in milliseconds.
 */
using System;
using System.IO;

namespace ToolControlOperations.FileTransfer
{
    public class FileTransferInfo
    {
        public string FileName { get; }
        public string FileDirectoryPath { get; }
        public int TimeoutMillisecs { get; }
        public bool ExtractFromZip { get; }

        public FileTransferInfo(string fileName, string directoryPath, bool extractFromZip = false, int timeoutMillisecs = 300300)
        {
            if (fileName != Path.GetFileName(fileName))
            {
                throw new ArgumentException("Improperly formed filename");
            }

            FileName = fileName;
            FileDirectoryPath = directoryPath;
            ExtractFromZip = extractFromZip;
            TimeoutMillisecs = timeoutMillisecs;
        }
    }
}
