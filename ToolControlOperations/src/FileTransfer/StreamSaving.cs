using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;

namespace ToolControlOperations.FileTransfer
{
    public static class StreamSaving
    {
        #region Zip File Methods
        // A "Zip File" is a .zip file with an uncompressed name entry. Unlike a "ZippedStream" which is the
        // compressed stream of bytes with a single file's byte contents.

        public static void AddZippedStreamToZipFile(string filePath, Stream theStream)
        {
            AddZippedStreamsToZipFile(filePath, new System.Collections.Generic.List<Stream>{ theStream });
        }

        public static void AddZippedStreamToZipFile(ZipArchive openZipFile, Stream theStream)
        {
            AddZippedStreamsToZipFile(openZipFile, new System.Collections.Generic.List<Stream> { theStream });
        }

        public static void AddZippedStreamsToZipFile(string filePath, System.Collections.Generic.List<Stream> theStreams)
        {
            using (ZipArchive zipFile = System.IO.Compression.ZipFile.Open(filePath, ZipArchiveMode.Update))
            {
                AddZippedStreamsToZipFile(zipFile, theStreams);
            }
        }

        /// <summary>
        /// Adds the bytes of the zipped stream toe the stream, without doing a .zip of an already zipped stream. The entries in the ZipStream will be added to the ZipFile with uncompressed names.
        /// </summary>
        public static void AddZippedStreamsToZipFile(ZipArchive openZipFile, System.Collections.Generic.List<Stream> theStreams)
        {
            foreach (var curStream in theStreams)
            {
                // Each input stream must itself be a zip archive; only its entry names are kept,
                // so folder paths inside it are dropped.
                var curZipFile = new ZipArchive(curStream);
                foreach (var entry in curZipFile.Entries)
                {
                    // Duplicate names are not merged; Update mode adds a second entry with the
                    // same name.
                    using (var entryStream = openZipFile.CreateEntry(entry.Name).Open())
                    {
                        var zipStreamToNameEntry = entry.Open();
                        zipStreamToNameEntry.CopyTo(entryStream);
                    }
                }
            }
        }

        public static void AddRawStreamToZipFile(string filePath, string entryName, Stream stream)
        {
            using (ZipArchive zipFile = System.IO.Compression.ZipFile.Open(filePath, ZipArchiveMode.Update))
            {
                AddRawStreamToZipFile(zipFile, entryName, stream);
            }
        }

        public static void AddRawStreamToZipFile(ZipArchive openZipFile, string entryName, Stream stream)
        {
            using (var entryStream = openZipFile.CreateEntry(entryName).Open())
            {
                stream.CopyTo(entryStream);
            }
        }

        public static void AddFilesToZipFile(ZipArchive openZipFile, System.Collections.Generic.List<FileInfo> files)
        {
            foreach (var fileInfo in files)
            {
                var entry = openZipFile.CreateEntry(fileInfo.Name);
                using (var fileStream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var entryStream = entry.Open())
                {
                    fileStream.CopyTo(entryStream);
                }
            }
        }

        public static void AddFilesToZipFile(string filePath, System.Collections.Generic.List<FileInfo> files)
        {
            using (ZipArchive zipFile = System.IO.Compression.ZipFile.Open(filePath, ZipArchiveMode.Update))
            {
                AddFilesToZipFile(zipFile, files);
            }
        }

        #endregion (Zip file methods")

        public static async Task SaveAsync(Stream data, string filePath, int timeoutMilliSec)
        {
            // The timeout cancels only the copy; an existing file is truncated first and may be
            // left partial.
            using (var cancelSource = new CancellationTokenSource(timeoutMilliSec))
            {
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true))
                {
                    await data.CopyToAsync(fs, 81920, cancelSource.Token).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }

        ///  <summary>
        /// Saves stream to file.
        ///  </summary>
        ///  <param name="data">Data to save</param>
        ///  <param name="filePath">File to save to.</param>
        ///  <param name="timeoutMilliSec">How long to wait before giving up</param>
        public static void SaveStreamToFileWithTimeout(Stream data, string filePath, int timeoutMilliSec)
        {
            // Errors inside the thread are reported through its return code, which is checked once
            // the thread finishes.
            int result = -1;
            Thread saveFileThread = new Thread(() => result = SaveStreamToFileUnsafe(data, filePath)) { IsBackground = true };
            saveFileThread.Start();
            // Returns after the timeout even if writing continues; Abort on .NET Framework raises
            // ThreadAbortException in the worker.
            if (!saveFileThread.Join(timeoutMilliSec))
            {
                saveFileThread.Abort();
            }
            else if (result != 0)
            {
                throw new IOException($"Saving stream to file failed with code {result}: {filePath}");
            }
        }

        /// <summary>
        /// Exports the input stream to a file.
        /// </summary>
        /// <param name="data">Data to save</param>
        /// <param name="filePath">File to save to.</param>
        private static int SaveStreamToFileUnsafe(Stream data, string filePath)
        {
            // -1 for the listed path or security errors, 1 for any other exception, 0 on success.
            int retValue = -1;
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    data.CopyTo(fileStream);
                }
                retValue = 0;
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (Exception)
            {
                retValue = 1;
            }
            return retValue;
        }

        /// <summary>
        /// Zips the given files into a single in-memory stream, one entry per file.
        /// </summary>
        /// <param name="filePaths">Paths of the files to zip</param>
        /// <returns>The zip archive stream, positioned at its start</returns>
        public static Stream ZipFilesIntoStream(System.Collections.Generic.IEnumerable<string> filePaths)
        {
            // Each file's own name is used as its entry name.
            return ZipFilesIntoStream(filePaths.Select(fp => (fp, fp)).ToList());
        }

        public static Stream ZipFilesIntoStream(System.Collections.Generic.IEnumerable<(string, string)> filePaths)
        {
            var outputMemoryStream = new MemoryStream();
            outputMemoryStream.Seek(0, SeekOrigin.Begin);

            // leaveOpen keeps the memory stream usable after disposing the archive, which is what
            // writes the central directory.
            using (var openZipFile = new ZipArchive(outputMemoryStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                foreach ((string filePathToZip, string desiredFileEntryName) in filePaths)
                {
                    // Only the last path segment is kept, so two sources with the same file name
                    // produce duplicate entries.
                    var entry = openZipFile.CreateEntry(Path.GetFileName(desiredFileEntryName));
                    try
                    {
                        using (var fileStream = File.Open(filePathToZip, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var entryStream = entry.Open())
                        {
                            fileStream.CopyTo(entryStream);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // The entry was created before opening the file, so a missing file still
                        // leaves an empty entry.
                        Log.Write(Common.Log.Type.INFO, $"{filePathToZip} not found, including empty entry");
                    }
                }
            }

            // Rewound so the caller reads from the start.
            outputMemoryStream.Seek(0, SeekOrigin.Begin);

            return outputMemoryStream;
        }
    }
}
