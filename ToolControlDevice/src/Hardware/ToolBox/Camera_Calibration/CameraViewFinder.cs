/*
 * Exposes a calibration image to the finder interface as debayered RGB, with guide lines for the
 * active drawer drawn on it. The first read of ImageData builds and caches the pixels, and later
 * reads return the same array. Overlays are drawn only for a drawer id above 0 on a 288-row image,
 * and the column marks only on camera 1 and the last system camera.
 */
using System;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.CameraBoard;
using System.Drawing;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraViewFinder : IFinder
    {
        #region private fields

        CameraCalibrationData mCamCalData;
        CalibrationImage mCalImage;
        int mActiveDrawer;
        int[] mImageData;

        #endregion

        #region public members

        public CameraViewFinder(CalibrationImage calImage, CameraCalibrationData camCalData, int activeDrawerId)
        {
            mCalImage = calImage;
            mCamCalData = camCalData;
            mActiveDrawer = activeDrawerId;
        }

        #endregion

        #region IFinder implementation

        public bool IsValid
        {
            get { return true; }
        }

        public Size Resolution
        {
            get { return mCalImage.Resolution; }
        }

        public int[] ImageData
        {
            get
            {
                // Lazy: nothing is debayered until ImageData is first read.
                if (mImageData == null) CreateImageData();
                return mImageData;
            }
        }

        void CreateImageData()
        {
            mImageData = new CalibrationImageDebayered(mCalImage).ImageData;

            if ((mActiveDrawer > 0) && (mCalImage.Resolution.Height == 288))
            {
                // Drawer ids are 1-based, hence the -1 when indexing the per-drawer arrays.
                var cutInTop = mCamCalData.CutInsTop[mActiveDrawer - 1];
                var cutInBottom = mCamCalData.CutInsBottom[mActiveDrawer - 1];
                mImageData.AddRowIndicator(mCalImage.Resolution, cutInTop + 16, Color.Red);
                // Row 287 is the last of 288 rows; e.g. a top cut-in of 10 and a bottom cut-in of
                // 10 put the red lines on rows 26 and 261.
                mImageData.AddRowIndicator(mCalImage.Resolution, 287 - cutInBottom - 16, Color.Red);

                if ((mCalImage.CameraId == 1) || (mCalImage.CameraId == mCamCalData.NumSystemCameras))
                {
                    var dotOffset = mCamCalData.DrawerCalData[mActiveDrawer - 1].DotLocationOffset;
                    var fidSpacing = mCamCalData.DrawerCalData[mActiveDrawer - 1].FidSpacingInPixels;
                    mImageData.AddColumnIndicator(mCalImage.Resolution, dotOffset, Color.Gold);
                    // Math.Round uses round-half-to-even by default: a dot offset of 100 and a
                    // spacing of 24.5 put the yellow lines at 76 and 124.
                    mImageData.AddColumnIndicator(mCalImage.Resolution, (int)Math.Round(dotOffset - fidSpacing), Color.Yellow);
                    mImageData.AddColumnIndicator(mCalImage.Resolution, (int)Math.Round(dotOffset + fidSpacing), Color.Yellow);
                }
            }
        }

        public string LogInfo()
        {
            return string.Empty;
        }

        #endregion
    }
}
