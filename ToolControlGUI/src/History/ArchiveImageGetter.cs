/*
 * Builds the file transfer request for one drawer's archive image in a WCF session, and rebuilds
 * it when the session or drawer changes. RefreshIfRequired decides whether the stored session,
 * drawer and closed-image flag are replaced. RefreshFileTransferRequest turns them into FileInfo,
 * and the constructor runs the same check once.
 */
namespace ToolControlGUI.History
{
    public class ArchiveImageGetter : Shared.Images.AbstractImageGetter
    {
        private ToolControlSystem.Wcf.WcfSession mSession;
        /// <summary>
        /// -1 together with a null mSession means no request has been built yet.
        /// </summary>
        private int mDrawer = -1;
        private bool mIsClosedImage;

        protected override System.Windows.Media.ImageSource DefaultImage => null;

        public bool RefreshIfRequired(ToolControlSystem.Wcf.WcfSession session, int drawer, bool isClosedImage)
        {
            // A refresh happens only for a non-null session that is either the first one or
            // differs in drawer, session ID or location ID. A null session leaves everything as it
            // is and returns false.
            if (session != null
                && (mSession == null || (drawer != mDrawer) || mSession.SessionID != session.SessionID || mSession.LocationID != session.LocationID)
                )
            {
                mSession = session;
                mDrawer = drawer;
                mIsClosedImage = isClosedImage;

                RefreshFileTransferRequest();

                ImageSource = null;

                return true;
            }

            return false;
        }

        private void RefreshFileTransferRequest()
        {
            if (mSession != null)
            {
                string imageFileName = ToolControlOperations.FileTransfer.ArchiveImageFileOps.GetFileName(mSession, mDrawer, mIsClosedImage);

                FileInfo = new ToolControlSystem.Wcf.WcfFileTransferRequest
                {
                    FileName = imageFileName,
                    Type = ToolControlSystem.Enums.FileTypes.ArchiveImage
                };
            }
        }

        public ArchiveImageGetter(ToolControlSystem.Wcf.WcfSession session, int drawer, bool isClosedimage, ToolControlSystem.Interfaces.IFileStreamService streamService, string filePathOverride = null)
            : base(streamService, filePathOverride)
        {
            RefreshIfRequired(session, drawer, isClosedimage);
        }
    }
}
