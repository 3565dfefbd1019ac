/*
 * Finds the white strip in a raw calibration image by scanning row pairs for runs of steady,
 * mid-bright averages, keeping the longest run under 320 rows. The constructor derives the minimum
 * length from the drawer's approximate fid spacing and runs the scan at once. IsValid compares the
 * result with that minimum, and the debug image shows the found rows in green only.
 */
using System;
using System.Linq;
using System.Text;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI.Shared.Images;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;


namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripFinder : IFinder
    { 
        public int CameraId => CalImage.CameraId;

        /// <summary>
        /// Number of fid spacings the strip must span at least; see GetMinNumRows.
        /// </summary>
        private const double MIN_NUM_FIDS = 5;
        
        public const int WHITE_STRIP_MARGIN = 8;
        private const int NUM_ROWS_MAX = 320;
        private const int  ROW_DIFFERENCE_MAX = 4;
        private const int ROW_AVG_MIN = 100;
        private const int ROW_AVG_MAX = 240;
        public int TopRowInRawCalibrationSpace { get; private set; } = 0;
        /// <summary>
        /// Inclusive last row; with NumRows 0 it is one above the top row.
        /// </summary>
        public int BottomRowInRawCalibrationSpace => TopRowInRawCalibrationSpace + NumRows - 1;
        public int NumRows { get; private set; } = 0;
        public double ApproximateFidSpacing { get; }
        
        public int DrawerPosition { get; }
        public CalibrationImage CalImage;
        private int mNumRowsMin;

        public WhiteStripFinder(CalibrationImage calImage, int drawerPosition)
        {
            CalImage = calImage;
            DrawerPosition = drawerPosition;
            ApproximateFidSpacing = CalibrationConstants.Fid.GetApproximatePixelSpacing(drawerPosition);
            mNumRowsMin = GetMinNumRows(ApproximateFidSpacing);
            FindWhiteFeature();
        }

        public static int GetMinNumRows(double fidSpacing)
        {
            // Five spacings plus 16 rows, truncated: spacing 10 gives 66.
            return (int)(MIN_NUM_FIDS * fidSpacing) + 16;
        }
        private void FindWhiteFeature()
        {
            var previousRowAverage = 0d;
            int top = 0;
            // Stops one short of the last row because each step reads two rows.
            for(var rowPosition = 0; rowPosition < Resolution.Height - 1; rowPosition++)
            {
                var rowImageData = new int[Resolution.Width * 2];
                // Copies two consecutive rows starting at rowPosition and averages them together.
                Array.Copy(CalImage.ImageData_Raw, rowPosition * Resolution.Width, rowImageData, 0, 2 * Resolution.Width);

                var rowAverage = rowImageData.Average();
                var rowDifference = Math.Abs(rowAverage - previousRowAverage);
                previousRowAverage = rowAverage;
                // A row continues the run when its average moved at most 4 from the previous one
                // and lies in 100–240. Row 0 always breaks the run, since the previous average
                // starts at 0.
                if (rowDifference <= ROW_DIFFERENCE_MAX && rowAverage >= ROW_AVG_MIN && rowAverage <= ROW_AVG_MAX)
                    continue;
                // Any other row ends the run begun at the previous break row; a run replaces the
                // best only if strictly longer and under NUM_ROWS_MAX. A run still open when the
                // scan ends is not measured.
                var length = rowPosition - top;
                if (length > NumRows && length < NUM_ROWS_MAX)
                {
                    TopRowInRawCalibrationSpace = top;
                    NumRows = length;
                }
                // The break row itself becomes the top of the next run.
                top = rowPosition;
            }
        }

        public bool IsValid => NumRows >= mNumRowsMin;
        public System.Drawing.Size Resolution => CalImage.Resolution;
        private int[] mImageData;

        public int[] ImageData
        {
            get
            {
                if (mImageData == null) CreateImageData();
                return mImageData;
            }
        }

        private void CreateImageData()
        {
            mImageData = new CalibrationImageDebayered(CalImage).ImageData;
            // Without a found strip the image stays a plain debayered copy.
            if (NumRows <= 0) return;
            // The image holds one int per pixel, row by row, so a row starts at row × width.
            var segmentStartIdx = TopRowInRawCalibrationSpace * CalImage.Resolution.Width;
            var segmentEndIdx = segmentStartIdx + NumRows * Resolution.Width;
            for(var imageIdx = segmentStartIdx; imageIdx < segmentEndIdx; imageIdx++)
            {
                //Display only the green channel
                mImageData[imageIdx] &= 0x00FF00;
            }
        }

        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append($"{nameof(TopRowInRawCalibrationSpace)}: {TopRowInRawCalibrationSpace}");
            sb.Append($"{nameof(NumRows)}: {NumRows}");
            sb.Append($"{nameof(mNumRowsMin)}: {mNumRowsMin}");
            sb.Append($"{nameof(IsValid)}: {IsValid}");
            sb.Append("CalImage: "+ CalImage.LogInfo());
            return sb.ToString();
        }

    }
}
