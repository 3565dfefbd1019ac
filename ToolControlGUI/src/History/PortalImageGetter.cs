/*
 * Builds the file transfer request for an archive image identified by a serial number and a time
 * stamp. The request is rebuilt on every RefreshIfRequired call that has a serial number.
 */
namespace ToolControlGUI.History
{
    public class PortalImageGetter : Shared.Images.AbstractImageGetter
    {
        private string mSerialNumber;
        private System.DateTime mTimeStamp;

        protected override System.Windows.Media.ImageSource DefaultImage => null;

        public bool RefreshIfRequired(string serialNumber, System.DateTime timeStamp)
        {
            // Any non-null serial number rebuilds the request and clears ImageSource, even when
            // the serial number and time stamp are unchanged. A null serial number returns false
            // and keeps the old request.
            if (serialNumber != null)
            {
                mSerialNumber = serialNumber;
                mTimeStamp = timeStamp;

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
                FileInfo = new ToolControlSystem.Wcf.WcfFileTransferRequest
                {
                    Type = ToolControlSystem.Enums.FileTypes.ArchiveImage,
                    FileName = ToolControlOperations.FileTransfer.ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber),
                    TimeStampTicks = mTimeStamp.Ticks
                };
            }
        }

        public PortalImageGetter(string serialNumber, System.DateTime timeStamp, ToolControlSystem.Interfaces.IFileStreamService streamService, string filePathOverride = null)
            : base(streamService, filePathOverride)
        {
            RefreshIfRequired(serialNumber, timeStamp);
        }
    }
}
