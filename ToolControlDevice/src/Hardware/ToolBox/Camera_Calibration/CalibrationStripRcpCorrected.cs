/*
 * Holds one camera's rotation and translation from its dewarped view into a common output frame.
 * Chained with the camera's dewarp, it converts points between calibration-raw, view-raw, dewarped
 * and that frame. Without an anchor or override, the transform is the identity. With an anchor, it
 * is solved so that this camera's reference fid lands where the anchor's fid spacing and angle
 * predict, given the gap between their pattern indices. A second transform, anchorToMaster, can
 * then be merged in. With an override, its four values are copied and nothing is measured.
 */
using System;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripRcpCorrected : CameraCalibrationData.AffineTransform
    {
        CalibrationStripDewarpCorrected mDewarp;
        System.Windows.Point mReferenceFidViewDewarped;
        int mReferenceFidPatternIndex;
        double mFidSpacing;
        double mDewarpedAngle;

        /// <summary>
        /// Only this private constructor does the work; the public constructors choose identity,
        /// anchored or override mode by the arguments they pass.
        /// </summary>
        private CalibrationStripRcpCorrected(CalibrationStripDewarpCorrected dewarp, double fidSpacing, FidCandidate referenceFidCalibrationRaw, int referenceFidPatternIndex, CalibrationStripRcpCorrected anchor, CalibrationStripRcpCorrected anchorToMaster, CameraCalibrationData.AffineTransform rcpOverride)
        {
            mDewarp = dewarp;
            // Runs in every mode. A null override leaves the identity (cosine 1, sine 0, no
            // shift), which stays in place when no anchor is given.
            LoadAffine(rcpOverride);
            // With an override, the reference fields and the angle keep their defaults and
            // CalculateAffine is not called.
            if (rcpOverride == null)
            {
                mFidSpacing = fidSpacing;
                // The reference fid is stored in dewarped coordinates, the space in which the
                // angle and the affine are solved.
                mReferenceFidViewDewarped = mDewarp.FromCalibrationRawToViewDewarped(referenceFidCalibrationRaw.Center);
                mReferenceFidPatternIndex = referenceFidPatternIndex;

                mDewarpedAngle = FindDewarpedAngle(dewarp.Finder);

                if (anchor != null)
                {
                    CalculateAffine(anchor, anchorToMaster);
                }
            }
        }

        public CalibrationStripRcpCorrected(CalibrationStripDewarpCorrected dewarp, double fidSpacing, FidCandidate referenceFidCalibrationRaw, int referenceFidPatternIndex, CalibrationStripRcpCorrected anchor, CalibrationStripRcpCorrected anchorToMaster = null) : this(dewarp, fidSpacing, referenceFidCalibrationRaw, referenceFidPatternIndex, anchor, anchorToMaster, null)
        { }

        public CalibrationStripRcpCorrected(CalibrationStripDewarpCorrected dewarp, double fidSpacing, FidCandidate referenceFidCalibrationRaw, int referenceFidPatternIndex) : this(dewarp, fidSpacing, referenceFidCalibrationRaw, referenceFidPatternIndex, null, null, null)
        { }

        public CalibrationStripRcpCorrected(CalibrationStripDewarpCorrected dewarp, CameraCalibrationData.AffineTransform rcpOverride) : this(dewarp, -1, null, -1, null, null, rcpOverride)
        { }

        public void LoadAffine(CameraCalibrationData.AffineTransform affine)
        {
           Cosine = affine != null ? affine.Cosine : 1;
           Sine = affine != null ? affine.Sine : 0;
           DeltaX = affine != null ? affine.DeltaX : 0;
           DeltaY = affine != null ? affine.DeltaY : 0;
        }

        /// <summary>
        /// Zeroes the translation unless values are given; CalculateAffine relies on this before it
        /// measures.
        /// </summary>
        private void LoadAffine(double relativeAngle, double dX = 0, double dY = 0)
        {
            Cosine = Math.Cos(relativeAngle);
            Sine = Math.Sin(relativeAngle);
            DeltaX = dX;
            DeltaY = dY;
        }

        private void CalculateAffine(CalibrationStripRcpCorrected anchor, CalibrationStripRcpCorrected anchorToMaster)
        {
            // Rotating by the anchor's angle minus this camera's angle turns this strip's
            // direction onto the anchor's.
            LoadAffine(anchor.mDewarpedAngle - mDewarpedAngle);

            // DeltaX and DeltaY are still zero here, so this is the reference fid after rotation
            // only.
            var masterFinalReference = FromViewDewarpedToMasterFinal(mReferenceFidViewDewarped);
            double patternIndexDiff = mReferenceFidPatternIndex - anchor.mReferenceFidPatternIndex;
            // Steps from the anchor's reference fid along the anchor's strip direction by the
            // pattern-index gap. Example: gap 20, spacing 40, angle 0 and anchor fid at (900, 128)
            // predict (1700, 128); if the rotated own fid is at (150, 130), then DeltaX = 1550 and
            // DeltaY = -2.
            double anchorMasterFinalReferenceX = patternIndexDiff * anchor.mFidSpacing * Math.Cos(anchor.mDewarpedAngle) + anchor.mReferenceFidViewDewarped.X;
            double anchorMasterFinalReferenceY = patternIndexDiff * anchor.mFidSpacing * Math.Sin(anchor.mDewarpedAngle) + anchor.mReferenceFidViewDewarped.Y;
            
            DeltaX = anchorMasterFinalReferenceX - masterFinalReference.X;
            DeltaY = anchorMasterFinalReferenceY - masterFinalReference.Y;

            if (anchorToMaster != null)
            {
                // Replaces the solved values with the result of Merge on this transform and
                // anchorToMaster.
                LoadAffine(CameraCalibrationData.AffineTransform.Merge(this, anchorToMaster));
            }
        }

        /// <summary>
        /// Uses the same five-row average as the raw-space angle, but only over value-31 columns
        /// kept 32 units clear of the view edges, with fid centres passed through the dewarp so the
        /// angle is in dewarped space.
        /// </summary>
        private double FindDewarpedAngle(CalibrationStripFinder finder)
        {
            var viewMinX = mDewarp.FromViewRawToCalibrationRaw(0, 0).X;
            var viewMaxX = mDewarp.FromViewRawToCalibrationRaw(CalibrationConstants.CameraSystem.ViewWidth, 0).X;
            var viewEdgeMargin = Math.Ceiling(31.75);

            // The query is lazy, so it runs again on each First and Last call inside the loop; if
            // no column passes, those calls throw.
            var linedUpValue31Columns = finder.CalibrationStripSegment
                .Where(s => s.Value == CalibrationConstants.CalStrip.ColumnMaxValue)
                .Where(s => s.Fids.All(f => (f.Center.X > viewMinX + viewEdgeMargin)))
                .Where(s => s.Fids.All(f => (f.Center.X < viewMaxX - viewEdgeMargin)));

            double angle = 0;
            for (int row = 0; row < CalibrationConstants.CalStrip.NumRows; ++row)
            {
                var lastColumnDewarpedFidCenter = mDewarp.FromCalibrationRawToViewDewarped(linedUpValue31Columns.Last().Fids[row].Center);
                var firstColumnDewarpedFidCenter = mDewarp.FromCalibrationRawToViewDewarped(linedUpValue31Columns.First().Fids[row].Center);

                var yDiff = lastColumnDewarpedFidCenter.Y - firstColumnDewarpedFidCenter.Y;
                var xDiff = lastColumnDewarpedFidCenter.X - firstColumnDewarpedFidCenter.X;
                angle += Math.Atan2(yDiff, xDiff);
            }

            return angle / CalibrationConstants.CalStrip.NumRows;
        }

        #region Conversion Functions

        public System.Windows.Point FromCalibrationRawToMasterFinal(double x, double y)
        {
            var point = mDewarp.FromCalibrationRawToViewDewarped(new System.Windows.Point(x, y));
            return FromViewDewarpedToMasterFinal(point);
        }

        public System.Drawing.Point FromCalibrationRawToMasterFinalRounded(double x, double y)
        {
            var point = FromCalibrationRawToMasterFinal(x, y);
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return new System.Drawing.Point((int) Math.Round(point.X), (int) Math.Round(point.Y));
        }

        public System.Windows.Point FromViewRawToMasterFinal(double x, double y)
        {
            var point = mDewarp.FromViewRawToViewDewarped(x, y);
            return FromViewDewarpedToMasterFinal(point);
        }

        private System.Windows.Point FromViewDewarpedToMasterFinal(System.Windows.Point point)
        {
            // Rotates about the origin by the stored angle, then shifts; with cosine 1 and sine 0,
            // a point just moves by (DeltaX, DeltaY).
            var x = point.X * Cosine - point.Y * Sine + DeltaX;
            var y = point.Y * Cosine + point.X * Sine + DeltaY;
            return new System.Windows.Point(x, y);
        }

        public System.Windows.Point FromMasterFinalToViewDewarped(double x, double y)
        {
            // Inverse of the forward map: subtract the shift, then rotate by the negative angle,
            // expanded into one expression per axis.
            var pointX = x * Cosine + y * Sine - DeltaX * Cosine - DeltaY * Sine;
            var pointY = y * Cosine - x * Sine - DeltaY * Cosine + DeltaX * Sine;
            return new System.Windows.Point(pointX, pointY);
        }

        private System.Windows.Point FromMasterFinalToCalibrationRaw(double x, double y)
        {
            var point = FromMasterFinalToViewDewarped(x, y);
            return mDewarp.FromViewDewarpedToCalibrationRaw(point);
        }

        public System.Drawing.Point FromMasterFinalToCalibrationRawRounded(double x, double y)
        {
            var point = FromMasterFinalToCalibrationRaw(x, y);
            return new System.Drawing.Point((int)Math.Round(point.X), (int)Math.Round(point.Y));
        }

        #endregion

        /// <summary>
        /// Adds the reference fid, its pattern index and the dewarped angle to the base transform's
        /// text.
        /// </summary>
        public override string LogInfo()
        {
            var log = new System.Text.StringBuilder();
            log.Append(base.LogInfo());
            log.Append(string.Format(" {0} = {1};", nameof(mReferenceFidViewDewarped), mReferenceFidViewDewarped));
            log.Append(string.Format(" {0} = {1};", nameof(mReferenceFidPatternIndex), mReferenceFidPatternIndex));
            log.Append(string.Format(" {0} = {1};", nameof(mDewarpedAngle), mDewarpedAngle));
            return log.ToString();
        }
    }
}
