using System;
using System.IO;
using System.Windows.Media.Imaging;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    /// <summary>
    /// Saves an image to the directory specified by the path makes transfer request if required
    /// </summary> 
    public static class WebCamImageSaver
    {
        /// <summary>
        /// Saves an image to the directory specified by the path 
        /// </summary>
        /// <param name="image"></param>
        /// <param name="fileName"></param> 
        /// <param name="info"></param>       
        /// <param name="imageQuality">Value between 0 and 100, defaults to 75</param>
        /// <param name="metaData">Optional image metadata</param>
        public static WcfFileTransferRequest SaveImage(BitmapSource image, string fileName, DateTime timeStamp, IDisplayManagerInfo info,
                    int imageQuality = 75, BitmapMetadata metaData = null, bool generateFileTransferRequest = true)
        {
            // Built locally because this machine creates the file; the same record drives the file
            // path and the transfer request.
            var fileTransferRequest = new WcfFileTransferRequest // typically will be defined on the service, but in this case we create the file
            {
                Type = FileTypes.VerificationImageCapture,
                FileName = fileName,
                DownloadFromService = false, // Important because file is created on this machine, so no need to download it to self
                TimeStampTicks = timeStamp.Ticks // we record a proper timestamp to the download in database table.  We don't want to worry about 
            // filename collisions in database and changes if file is updated from different camera in the same second so have a separate timestamp.
            // We need to decide which timestamp to use to "control" our three interacting timestamps.  This timestamp is the one.  In the case when some program
            // overwrites the image, the file size check will fail since it's different, and another download request will be processed.
            };
            // The path is derived from Type and FileName, so the getter can locate the same file
            // later from the same values.
            var locator = new FileTypesLocator(fileTransferRequest);

            if (!Directory.Exists(locator.Directory))
            {
                Directory.CreateDirectory(locator.Directory);
            }

            // FileMode.Create overwrites an earlier image with the same name, keeping the
            // verification pointing at one file.
            using (var stream = new FileStream(locator.FullPath, FileMode.Create))
            {
                // Quality is passed to the encoder without clamping; the expected range is 0 to
                // 100.
                var jpgEncoder = new JpegBitmapEncoder { QualityLevel = imageQuality };
                var bitmapFrame = BitmapFrame.Create(image, thumbnail: null, metadata: metaData, colorContexts: null);
                jpgEncoder.Frames.Add(bitmapFrame);
                jpgEncoder.Save(stream);
            }

            // The file is written before the request is queued, so a queued transfer never points
            // to a missing file; a failed save throws before any row is added.
            if (generateFileTransferRequest)
            {
                using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    new FileTransferRequestDb(conn).Add(fileTransferRequest);
                }
            }

            return fileTransferRequest;
        }
    }
}
