using ToolControlGUI.Shared.Images;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using System;
using System.Windows.Media;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.History
{
    /// <summary>
    /// Getter for verification image captures
    /// </summary>
    public class VerificationImageCaptureGetter : AbstractImageGetter
    {
        //  Originally I was going to create new table records each time an image is created such that each new upload would have it's own 
        //  record.  Then the problem is what if verification is revised, and the image needs to be overwritten.  Also, with unique records
        //  created for each file transfer, we would potentially have multiple image uploaded for the same change.  This adds unnecessary
        //  image uploads and could cause more data to be transferred with no benefit.  Also, it makes it so that the verification still 
        //  points to the correct file even when overwritten.
        //Also note:
        //  Tool id as well as timestamp needed to avoid collision if verification id's are duplicated

        /// <summary>
        /// Verification id is not unique - pair with serial number and timestamp for uniqueness (but note that this VM has a timestamp itself)
        /// </summary>
        private int mToolId;
        /// <summary>
        /// Verification id is not unique - pair with serial number and timestamp for uniqueness (but note that this VM has a timestamp itself)
        /// </summary>
        private int mVerificationId;
        /// <summary>
        /// A null serial number means no image is set up; both RefreshIfRequired and
        /// RefreshFileTransferRequest treat it as the "nothing to show" signal.
        /// </summary>
        private string mSerialNumber;
        private DateTime mTimeStamp;

        /// <summary>
        /// With no default image, nothing is shown until the file has been loaded.
        /// </summary>
        protected override ImageSource DefaultImage => null;

        /// <summary>
        /// Used in transaction report to change image source for new selected transaction.
        /// Returns true if image source has changed by this call
        /// </summary>
        public bool RefreshIfRequired(string serialNumber, DateTime timeStamp, int toolId, int verificationId)
        {
            // A null serial number leaves the previous selection and image untouched and returns
            // false.
            if (serialNumber != null)
            {
                mSerialNumber = serialNumber;
                mTimeStamp = timeStamp;
                mToolId = toolId;
                mVerificationId = verificationId;

                // FileInfo is rebuilt from the new key first, then the old image is cleared so the
                // next load uses the new file.
                RefreshFileTransferRequest();
                ImageSource = null;

                return true;
            }
            return false;
        }
        private void RefreshFileTransferRequest()
        {
            if (mSerialNumber != null)
            {
                // Type, file name and ticks must equal what WebCamImageSaver wrote, or the lookup
                // will miss the saved file.
                FileInfo = new WcfFileTransferRequest
                {
                    Type = FileTypes.VerificationImageCapture,
                    FileName = ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber, mToolId, mVerificationId),
                    TimeStampTicks = mTimeStamp.Ticks // refer to WebCamImageSaver's comment for discussion of why we have one timestamp for filename, and one for database transaction
                };
            }
        }

        public VerificationImageCaptureGetter(string serialNumber, DateTime timeStamp, int toolId, int verificationId, ToolControlSystem.Interfaces.IFileStreamService streamService, string filePathOverride = null)
            : base(streamService, filePathOverride)
        {
            // Shares the refresh path, so a null serial number yields a getter with no FileInfo.
            RefreshIfRequired(serialNumber, timeStamp, toolId, verificationId);
        }
    }
}
