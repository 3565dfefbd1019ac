/*
 * Gets a trained drawer image through AbstractImageGetter, building its transfer request from a
 * drawer index and serial number. The fields start at -1 and empty, so the constructor's call to
 * RefreshIfRequired builds the first request unless it is given exactly those values.
 */
using System.Windows.Media;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.OpticalToolBox
{
    public class TrainedDrawerImageGetter : AbstractImageGetter
    {
        private int mDrawer = -1;
        private string mSerialNumber = string.Empty;

        public TrainedDrawerImageGetter(int drawer, string serialNumber, IFileStreamService streamService, string filePathOverride = null) : base(streamService, filePathOverride)
        {
            RefreshIfRequired(drawer, serialNumber);
        }

        protected override ImageSource DefaultImage { get; }


        /// <summary>
        /// Returns true only when the drawer or serial number changed, e.g. the same drawer with a
        /// new serial; the request is then rebuilt and the old ImageSource dropped.
        /// </summary>
        public bool RefreshIfRequired(int drawer, string serialNumber)
        {
            if (drawer != mDrawer || serialNumber != mSerialNumber)
            {
                mDrawer = drawer;
                mSerialNumber = serialNumber;
                RefreshFileTransferRequest();
                ImageSource = null;
                return true;
            }
            return false;
        }

        private void RefreshFileTransferRequest()
        {
            FileInfo = new WcfFileTransferRequest()
            {
                Type = FileTypes.TrainedDrawerImage,
                TypeIndex = mDrawer,
                SerialNumber = mSerialNumber
            };
        }
    }
}
