/*
 * Loads an image for a file transfer request on first read and caches it, or writes the same file
 * to disk on demand. Both paths pass this object and the constructor's path override to
 * FileGetter.ExecuteGetter. ProcessStream either turns a stream into a bitmap or copies it to a
 * file. Which one depends on whether SaveToFile has set a save path for the length of its
 * ExecuteGetter call. When no image could be loaded, the ImageSource getter returns the subclass's
 * DefaultImage instead.
 */
using System;
using System.IO;
using System.Windows.Media;
using Common;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.Images
{
    public abstract class AbstractImageGetter : IFileGetter
    {
        private readonly string mFilePathOverride;
        private ImageSource mImageSource;
        private string mFilePathSaveString;
        public bool ExtractFromZip { get; }

        public bool ForceServiceUpdate { get; }

        public bool LocalSaveOverride { get; }

        public bool InvalidImageFile { get; protected set; }
        public IFileStreamService StreamInterface { get; }
        public ToolControlSystem.Wcf.WcfFileTransferRequest FileInfo { get; internal set; }

        public ImageSource ImageSource
        {
            get
            {
                // Loading runs only while nothing is cached; a failed load leaves mImageSource
                // null, so every later read tries again.
                if (mImageSource == null && FileInfo != null)
                {
                    // Reset on each attempt so the flag reflects only the latest load.
                    InvalidImageFile = false;
                    try
                    {
                        FileGetter.ExecuteGetter(this, mFilePathOverride);
                    }
                    catch (ToolControlSystem.ToolControlException ex)
                    {
                        // Only the file format condition marks the file invalid; other tool
                        // control conditions are just logged.
                        if (ex.Condition.Condition == ConditionCodes.FileFormatError)
                        {
                            InvalidImageFile = true;
                        }
                        Log.Write(ex.Condition.DevInfo());
                    }
                    catch (NotSupportedException)
                    {
                        InvalidImageFile = true;
                        Log.Write(Log.Type.MajorError, $"Could not convert item to image: {FileInfo.LogInfo()}");
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }

                ImageSource retVal = mImageSource ?? DefaultImage;

                // Freezing makes the returned image read-only, so it can be used from threads
                // other than the one that created it.
                retVal?.Freeze();

                return retVal;
            }
            protected set => mImageSource = value;
        }


        protected AbstractImageGetter(IFileStreamService streamInterface, string filePathOverride)
        {
            StreamInterface = streamInterface;
            mFilePathOverride = filePathOverride;
        }

        protected abstract ImageSource DefaultImage { get; }

        public Stream GetStream()
        {
            return null;
        }

        public void ProcessStream(Stream theStream)
        {
            // A non-null save path means SaveToFile is running, so the stream goes to disk and the
            // cached image is left as it is.
            if (mFilePathSaveString == null)
            {
                mImageSource = FileGetter.StreamToBitmap(theStream);
            }
            else
            {
                SaveToFile(theStream, mFilePathSaveString);
            }
        }

        public void Cleanup()
        {
            FileGetter.CleanupStaleFilesWithIndex(this);
        }


        public void SaveToFile(string filePath)
        {
            try
            {
                mFilePathSaveString = filePath;
                FileGetter.ExecuteGetter(this, mFilePathOverride);
            }
            finally
            {
                // Cleared in finally so later loads, even after a failed save, decode into an
                // image again instead of writing to the old path.
                mFilePathSaveString = null;
            }
        }

        private void SaveToFile(Stream theStream, string filePath)
        {
            // FileMode.Create replaces any existing file at this path.
            using (FileStream file = new FileStream(filePath, FileMode.Create))
            {
                theStream.CopyTo(file);
            }
        }
    }
}
