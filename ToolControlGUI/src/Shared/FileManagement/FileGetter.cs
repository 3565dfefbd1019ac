using System;
using System.IO;
using System.Windows.Media.Imaging;
using Common;
using ToolControlGUI.ServiceInterface;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    ///     Utility operations for the get process
    /// </summary>
    public static class FileGetter
    {
        /// <summary>
        /// Call to exceute the get with our strategy class.
        /// </summary>
        public static bool ExecuteGetter(IFileGetter getter, string filePathOverride = null)
        {
            // A getter without request info cannot locate or request anything.
            if (getter.FileInfo == null)
            {
                throw new ArgumentNullException(nameof(getter.FileInfo));
            }

            // check locally
            var TargetPath = filePathOverride;
            FileTypesLocator FileLocator = null;

            // generate normal target path from file ID
            if (getter.ForceServiceUpdate || string.IsNullOrWhiteSpace(TargetPath))
            {
                FileLocator = new FileTypesLocator(getter.FileInfo);
                // A null file name resolves to the directory itself.
                TargetPath = Path.Combine(FileLocator.Directory, FileLocator.FileName ?? string.Empty);
            }

            // should we try to open a local copy?
            if (!getter.ForceServiceUpdate)
            {
                // The local copy is only tried when updates are not forced.
                if (File.Exists(TargetPath))
                {
                    try
                    {
                        // process the streams
                        using (var InputStream = File.Open(TargetPath, FileMode.Open, FileAccess.Read))
                        {
                            // The getter receives the local file directly. The service is not
                            // contacted.
                            getter.ProcessStream(InputStream);
                            InputStream.Close();
                        }

                        // False means a local copy was used; true means the file came from the
                        // service.
                        return false;
                    }
                    catch (NotSupportedException E)
                    {
                        // With an explicit path this read failure is fatal. Otherwise the code
                        // goes on to fetch from the service.
                        Log.Write(Log.Type.Error, $"Could not open {TargetPath}: {E.Message}");

                        // explicit local storage location specified, and
                        // point where change to open from service instead
                        if (!string.IsNullOrWhiteSpace(filePathOverride))
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.FileFormatError, ConditionLocations.Wcf_PullFile));
                        }
                    }
                    catch (Exception E)
                    {
                        // Other read errors are logged and the code falls through to the service.
                        Log.Write(E);
                    }
                }

                // explicit local storage location
                if (!string.IsNullOrWhiteSpace(filePathOverride))
                {
                    // An explicit path that produced no usable file throws here and is never
                    // filled from the service.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidLicense, ConditionLocations.Gui_FileTransfer));
                }
            }

            // kind of a different path
            if (getter.StreamInterface != null)
            {
                // Service faults inside are turned into a ToolControl condition at
                // Gui_FileTransfer. The stream interface is the connection here, so the missing
                // display manager's service interface is not asked for.
                ServiceOperationWrapper.TryServiceOp_Exception(null, ConditionLocations.Gui_FileTransfer, () =>
                {
                    // The getter's own stream is preferred; PullFile is used only if that returns
                    // null.
                    using (var MasterInputStream = getter.GetStream() ?? getter.StreamInterface.PullFile(getter.FileInfo))
                    {
                        using (var PersistedStream = new MemoryStream())
                        {
                            // Create a copy of the stream to make it seekable, repeatedly readable.
                            var ByteBuffer = new byte[1 << 20];
                            int BytesRead;

                            // copy until end.
                            while ((BytesRead = MasterInputStream.Read(ByteBuffer, 0, 1 << 20)) > 0)
                            {
                                PersistedStream.Write(ByteBuffer, 0, BytesRead);
                                PersistedStream.Flush();
                            }

                            // give to underlying class
                            getter.ProcessStream(PersistedStream);

                            // polish the file
                            try
                            {
                                // Cleanup runs only when the target directory already exists.
                                if (Directory.Exists(FileLocator.Directory))
                                {
                                    getter.Cleanup();
                                }

                                // Getters that set LocalSaveOverride handle the data themselves
                                // and nothing is written here.
                                if (!getter.LocalSaveOverride)
                                {
                                    StreamToFile(PersistedStream, FileLocator, getter.ExtractFromZip);
                                }
                            }
                            catch (Exception E)
                            {
                                Log.Write(Log.Type.Error, $"Failed to save file: {E}");
                                // Any cleanup or save error is reported as WriteFailed after the
                                // full error is logged.
                                throw new ToolControlException(new ConditionInfo(ConditionCodes.ErrorSavingFileToCache, ConditionLocations.Gui_FileTransfer));
                            }

                            PersistedStream.Close();
                        }
                    }
                }, false);
            }
            else
            {
                // Without a service channel there is no way to fetch the file.
                throw new ToolControlException(new ConditionInfo(ConditionCodes.NoServiceConnection, ConditionLocations.Gui_FileTransfer, GUIStrings.ServiceConnectionRequired));
            }

            return true;
        }

        /// <summary>
        /// Utility in this class
        /// </summary>
        public static BitmapImage StreamToBitmap(Stream theStream)
        {
            // Rewinds first, because the stream may have just been written or read.
            theStream.Seek(0, SeekOrigin.Begin);
            var Image = new BitmapImage();
            Image.BeginInit();
            Image.StreamSource = theStream;

            // read only after load
            Image.CacheOption = BitmapCacheOption.OnLoad;

            // maintain pixel format
            Image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            Image.EndInit();
            // Frozen images can be used from threads other than the one that built them.
            Image.Freeze();
            return Image;
        }

        // simple utility
        private static void StreamToFile(Stream theStream, FileTypesLocator locator, bool extractFromZip = false)
        {
            // The stream is rewound so the whole copy is written, not just what remains after
            // earlier reads.
            theStream.Seek(0, SeekOrigin.Begin);
            new FileReceiver(new FileTransferInfo(locator.FileName, locator.Directory, extractFromZip, 300300), null, null, null).Push(theStream);
        }

        /// <summary>
        ///     Delete all "staled" files
        /// </summary>
        public static void CleanupStaleFilesWithIndex(IFileGetter getter)
        {

            var Locator = new FileTypesLocator(getter.FileInfo);
            // Matches files named "<TypeIndex>-...", so TypeIndex 7 matches "7-a.png" but not
            // "17-a.png".
            foreach (var File in Directory.GetFiles(Locator.Directory, $"{getter.FileInfo.TypeIndex}-*"))
            {
                try
                {
                    Log.Write($"Deleting {File}");
                    System.IO.File.Delete(File);
                }
                catch (Exception E)
                {
                    // A file that cannot be deleted is logged, and the loop continues with the
                    // rest.
                    Log.Write(E);
                }
            }
        }
    }
}
