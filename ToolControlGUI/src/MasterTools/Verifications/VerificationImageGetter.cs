/*
 * Tells the shared image loader which stored verification image to fetch, keyed by the
 * verification id and its image timestamp, and supplies no fallback image.
 */
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using System.Windows.Media;


namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationImageGetter : AbstractImageGetter
    {
        public VerificationImageGetter( WcfVerification verification, IFileStreamService streamInterface, string filePathOverride = null )
            : base( streamInterface, filePathOverride )
        {
            // No request is built for a null verification, or for one with neither an image
            // timestamp nor an override path; an override alone sends TimeStampTicks 0.
            if ( verification != null && ( verification.ImageUpdated != null || filePathOverride != null ) )
            {
                this.FileInfo = new WcfFileTransferRequest
                {
                    Type = FileTypes.VerificationImage,
                    TypeIndex = verification.Id,
                    TimeStampTicks = verification.ImageUpdated == null? 0 : verification.ImageUpdated.Value.Ticks,
                };
            }
        }

        protected override ImageSource DefaultImage
        {
            get
            {
                return null;
            }
        }
    }
}
