/*
 * Saves a verification image as a JPEG with descriptive metadata by delegating to
 * WebCamImageSaver. The file name comes from ArchiveImageFileOps.GetFileName using the timestamp,
 * serial number, tool id and verification id. The serial number fallback applies only to the
 * metadata; the file name receives deviceSerialNumber exactly as it was passed in.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using ToolControlDatabase;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    internal static class VerificationImageCaptureSaver
    {
        internal static WcfFileTransferRequest SaveImage(BitmapSource image, int toolId, int verificationId, IDisplayManagerInfo info, DateTime timeStamp, string deviceSerialNumber, int imageQuality = 75,
          string title = null, bool generateFileTransferRequest = true)
        {
            var metaData = new BitmapMetadata("jpg");
            metaData.ApplicationName = deviceSerialNumber ?? "Undefined serial number";
            metaData.Title = title ?? $"Verification Image Capture: tid {toolId} vid {verificationId}";
            // Subject records the local time of saving, which is separate from the timeStamp
            // parameter that drives the file name and the transfer request.
            metaData.Subject = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return WebCamImageSaver.SaveImage(image, ArchiveImageFileOps.GetFileName(timeStamp, deviceSerialNumber, toolId, verificationId), timeStamp, info, imageQuality, metaData,
                generateFileTransferRequest);
        }
    }
}
