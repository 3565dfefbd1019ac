/*
 * Saves each drawer image in a set as a JPEG file tagged with metadata, and records a
 * file-transfer request for each in the device database. The JPEG quality comes from the device
 * configuration. For each image, a transfer request is built from the shared timestamp, the device
 * serial, the drawer and the open/closed flag, and FileTypesLocator turns that request into the
 * target directory and full path. The metadata is written onto the image before it is saved, so
 * the tags end up in the file. The database row is added only after the file is written.
 */
namespace ToolControlDevice.Hardware.CameraBoard
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text;
    using ToolControlDatabase;
    using ToolControlDatabase.Update;
    using ToolControlOperations.FileTransfer;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;
    using static System.Runtime.Serialization.FormatterServices;

    public static class ArchiveImageSaver
    {
        /// <summary>
        /// PropertyItem has no public constructor, so one uninitialised instance is made once and
        /// refilled before each SetPropertyItem call; Id, Type, Value and Len must all be set
        /// together every time.
        /// </summary>
        static PropertyItem mPropertyItemTemplate = (PropertyItem)GetUninitializedObject(typeof(PropertyItem));

        /// <summary>
        /// Returns the number of images processed. An exception from saving or the database stops
        /// the loop, and images already handled stay on disk with their requests stored.
        /// </summary>
        public static int SaveImageSet(IEnumerable<DrawerImageData> imageSet, IDeviceInfo deviceInfo, DateTime timeStamp, CameraCalibrationData calData)
        {
            EncoderParameters encoderParameters = new EncoderParameters(1);
            int quality = (int)deviceInfo.DeviceConfig.ArchiveImageQuality;
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            // First throws if no JPEG encoder is installed.
            ImageCodecInfo codecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

            int imagesSaved = 0;
            WcfFileTransferRequest transferRequest;
            FileTypesLocator fileTypesLocator;

            foreach (DrawerImageData image in imageSet)
            {
                transferRequest = new WcfFileTransferRequest()
                {
                    Type = FileTypes.ArchiveImage,
                    FileName = ArchiveImageFileOps.GetFileName(timeStamp, deviceInfo.Device.SerialNumber, image.Drawer, image.IsClosedImage),
                    DownloadFromService = false,
                    TimeStampTicks = timeStamp.Ticks,
                };
                fileTypesLocator = new FileTypesLocator(transferRequest);

                //Watch the directory. On devices this directory won't exists at startup.
                if (!Directory.Exists(fileTypesLocator.Directory))
                {
                    Directory.CreateDirectory(fileTypesLocator.Directory);
                }

                // This must run before Save, because the tags are written into the saved file.
                AttachMetaDataToImage(image, deviceInfo, calData);
                image.DecodedImage.Save(fileTypesLocator.FullPath, codecInfo, encoderParameters);

                // A separate connection is opened and disposed for each image.
                using (var connection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                {
                    connection.Open();
                    FileTransferRequestDb fileDb = new FileTransferRequestDb(connection);
                    fileDb.Add(transferRequest);
                }

                imagesSaved++;
            }

            return imagesSaved;
        }

        /// <summary>
        /// With null calData, only tag 270 is written; otherwise three tags are set.
        /// </summary>
        static void AttachMetaDataToImage(DrawerImageData image, IDeviceInfo deviceInfo, CameraCalibrationData calData)
        {
            //http://exiv2.org/tags.html
            //270
            mPropertyItemTemplate.Id = 270; //not a name, but id, so tags can be different types in different places.
            mPropertyItemTemplate.Type = 2; //ASCII
            // The string ends in a NUL byte, and Len is its byte count. For example, serial "A1",
            // drawer 3, closed gives "A1 drawer 3 closed\0", which is 19 bytes.
            mPropertyItemTemplate.Value = Encoding.UTF8.GetBytes(String.Format("{0} drawer {1} {2}\0", deviceInfo.Device.SerialNumber, image.Drawer, image.IsClosedImage ? "closed" : "open"));
            mPropertyItemTemplate.Len = mPropertyItemTemplate.Value.Length;
            image.DecodedImage.SetPropertyItem(mPropertyItemTemplate);

            if (calData != null)
            {
                // Drawers are numbered from 1, so drawer 1 reads index 0; a drawer beyond the
                // calibration list throws.
                var dpi = calData.DrawerCalData[image.Drawer - 1].FidSpacingInPixels;
                var y = dpi;

                //37510
                mPropertyItemTemplate.Id = 37510;
                mPropertyItemTemplate.Type = 2; //ASCII
                // Formatted with three decimals in the current culture, so 12.5 becomes
                // "12.500\0".
                mPropertyItemTemplate.Value = Encoding.UTF8.GetBytes(String.Format("{0:0.000}\0",y));
                mPropertyItemTemplate.Len = mPropertyItemTemplate.Value.Length;
                image.DecodedImage.SetPropertyItem(mPropertyItemTemplate);

                //physical resolution, 2 for this tag:
                mPropertyItemTemplate.Id = 2;
                mPropertyItemTemplate.Type = 1; //Byte
                // These are the raw bytes of the spacing value in machine byte order, so the
                // length follows its type, for example 8 bytes for a double.
                mPropertyItemTemplate.Value = BitConverter.GetBytes(dpi);
                mPropertyItemTemplate.Len = mPropertyItemTemplate.Value.Length;
                image.DecodedImage.SetPropertyItem(mPropertyItemTemplate);
            }


        }
    }
}
