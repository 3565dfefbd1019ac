/*
 * For one camera, finds where the ROI edges fall along the calibration strip pattern, in
 * fid-pattern index units. The constructor measures the strip's tilt in raw image space from the
 * first and last value-31 columns. It scales the finder's fid spacing by the cosine of that tilt
 * to get a horizontal spacing. A reference fid of known pattern index then anchors a linear map
 * from image X to pattern index. The two public edge methods apply that map after shifting the ROI
 * by a whole or fractional number of fids. ColumnStart starts at the override or -1.
 */
namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    using System;
    using System.Linq;
    using Common;

    public class CalibrationStripHorizontalAlignmentCorrected
    {
        CalibrationStripFinder mFinder;
        double mAdjustedFidSpacing;
        FidCandidate mReferenceFidCalibrationRaw;
        int mReferenceFidPatternIndex;

        public int ColumnStart;

        public CalibrationStripHorizontalAlignmentCorrected(CalibrationStripFinder finder, FidCandidate referenceFidCalibrationRaw, int referenceFidPatternIndex, int columnStartOverride = -1)
        {
            mFinder = finder;
            ColumnStart = columnStartOverride;
            mReferenceFidCalibrationRaw =referenceFidCalibrationRaw;
            mReferenceFidPatternIndex = referenceFidPatternIndex;

            // The cosine projects the spacing onto the X axis: a spacing of 45 at a tilt of 0.05
            // rad becomes about 44.94.
            mAdjustedFidSpacing = finder.FidSpacing * Math.Cos(FindUncorrectedStripAngle());
        }

        private double FindUncorrectedStripAngle()
        {
            var linedUpValue31Columns = mFinder.CalibrationStripSegment.Where(s => s.Value == CalibrationConstants.CalStrip.ColumnMaxValue);

            double angle = 0;
            // Averages the atan2 angle over five rows, taking the same row index from the first
            // and last columns, so each of those columns needs at least five fids.
            for (int row = 0; row < CalibrationConstants.CalStrip.NumRows; ++row)
            {
                var lastColumnFidCenterRaw = linedUpValue31Columns.Last().Fids[row].Center;
                var firstColumnFidCenterRaw = linedUpValue31Columns.First().Fids[row].Center;

                var yDiff = lastColumnFidCenterRaw.Y - firstColumnFidCenterRaw.Y;
                var xDiff = lastColumnFidCenterRaw.X - firstColumnFidCenterRaw.X;
                angle += Math.Atan2(yDiff, xDiff);
            }

            return angle / CalibrationConstants.CalStrip.NumRows;
        }

        public double GetRoiLeftEdgePatternIndex(double shift = 0)
        {
            var width = CalibrationConstants.CameraSystem.RoiWidth;
            // Centres the ROI horizontally; for an image 1280 wide this gives 64.
            var imageLeftEdgeX = (mFinder.Resolution.Width - width) / 2;
            // shift is measured in fids: a shift of 1 with an adjusted spacing of 45 moves the
            // left edge from 64 to 109.
            var roiLeftEdgeX = (int)Math.Round(shift * mAdjustedFidSpacing + imageLeftEdgeX);
            return GetPatternIndexAt(roiLeftEdgeX);
        }

        public double GetRoiRightEdgePatternIndex(double shift = 0)
        {
            var width = CalibrationConstants.CameraSystem.RoiWidth;
            var imageLeftEdgeX = (mFinder.Resolution.Width - width) / 2;
            var roiRightEdgeX = (int)Math.Round(shift * mAdjustedFidSpacing + imageLeftEdgeX + width);
            return GetPatternIndexAt(roiRightEdgeX);
        }

        private double GetPatternIndexAt(int x)
        {
            var originFidCenterX = mReferenceFidCalibrationRaw.Center.X;
            // Linear in X. Reference index 40 at X 600 with spacing 45 gives, at X 64, 40 - (600 -
            // 64) / 45 ≈ 28.09. The result can be fractional or negative.
            var ret = mReferenceFidPatternIndex - (originFidCenterX - x) / mAdjustedFidSpacing;
            return ret;
        }
    }
}
