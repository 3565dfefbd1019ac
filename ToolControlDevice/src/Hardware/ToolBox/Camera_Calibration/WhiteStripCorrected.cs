/*
 * Holds one camera's white strip result and draws it. WhiteStripCorrected keeps a finder, the
 * cut-ins and the top row of a 256-row region of interest; the region's bottom row and a view
 * start 16 rows above the top are derived from it. WhiteStripCorrectedVM copies the finder's image
 * and marks the region and the cut-ins on it.
 */
using System.Drawing;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripCorrected
    {
        public WhiteStripFinder Finder { get; }
        public int TopCutIn { get; }
        public int BottomCutIn { get; }
        public int CameraRoiTopRow { get; }
        /// <summary>
        /// The bounds are inclusive: a top row of 20 gives a bottom row of 275 and a view start of
        /// 4, and a 288-row view starting there ends 16 rows below the region.
        /// </summary>
        public int CameraRoiBottomRow => CameraRoiTopRow + 256 - 1;
        public int CameraViewRowStart => CameraRoiTopRow - 16;

        public WhiteStripCorrected(WhiteStripFinder finder, int topCutIn, int bottomCutIn, int cameraRoiTopRow)
        {
            Finder = finder;
            TopCutIn = topCutIn;
            BottomCutIn = bottomCutIn;
            CameraRoiTopRow = cameraRoiTopRow;
        }
    }

    public class WhiteStripCorrectedVM : AbstractImageOverlayVM
    {
        WhiteStripCorrected mCorrected;

        public WhiteStripCorrectedVM(WhiteStripCorrected corrected, IDisplayManagerInfo info, string titleText = null) : base(GetTitleText(titleText, corrected), info)
        {
            mCorrected = corrected;
            // Without a finder there is no image to load, and Activate finishes at once.
            if (mCorrected.Finder != null)
            {
                int[] imageData = CreateImageData();
                LoadImageSource(imageData, mCorrected.Finder.Resolution);
            }
        }

        static string GetTitleText(string titleOverride, WhiteStripCorrected corrected)
        {
            if (!string.IsNullOrEmpty(titleOverride))
                return titleOverride;

            return $"{GUIStrings.Camera}: {corrected.Finder.CameraId} - {corrected.Finder.ApproximateFidSpacing} pixels / FID";
        }

        public override void Activate()
        {
            if (mCorrected.Finder == null)
            {
                OnFinished();
            }
            else
            {
                base.Activate();
            }
        }

        int[] CreateImageData()
        {
            // ToArray makes a new array, so the indicators never touch the finder's own data.
            var imageData = mCorrected.Finder.ImageData.ToArray();
            var cameraHwPixelOffset = mCorrected.Finder.CalImage.Origin.Y;
            // Region rows are in camera space and are shifted by the image origin Y to get image
            // rows; e.g. a top row of 40, an origin of 24 and a top cut-in of 5 put the plain line
            // at 16 and the yellow line at 21.
            imageData.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiTopRow - cameraHwPixelOffset);
            imageData.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiBottomRow - cameraHwPixelOffset);
            imageData.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiTopRow + mCorrected.TopCutIn - cameraHwPixelOffset, Color.Yellow);
            imageData.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiBottomRow - mCorrected.BottomCutIn - cameraHwPixelOffset, Color.Yellow);
            return imageData;
        }
    }
}
