/*
 * Builds per-pixel dewarp lookup tables from a detected calibration strip and uses them to convert
 * points between calibration-raw, calibration-dewarped, view-raw and view-dewarped coordinates.
 * Column errors are measured against a reference column, blended into one delta per pixel for each
 * axis, scaled to a target fid spacing, inverted, centred over the view's range, sliced into
 * view-sized tables and inverted again. Every conversion adds the delta found at the point's
 * rounded, clamped index. Whether the calibration tables are null decides if conversions go
 * through calibration space or use view-only tables. A small two-point line helper follows the
 * class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows;
using ToolControlDevice.Hardware.CameraBoard;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlDevice.Hardware.Commands;
using Point = System.Windows.Point;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripDewarpCorrected
    {

        /// <summary>
        /// View origin in the same frame as the calibration image's origin; the two origins
        /// together give the offset between view and calibration coordinates.
        /// </summary>
        private System.Drawing.Point mViewOrigin;
        /// <summary>
        /// Each table holds one delta per pixel along one axis: a coordinate plus the entry at its
        /// index gives the coordinate in the other space.
        /// </summary>
        private double[] mCalibrationDewarpedToCalibrationRawX;
        private double[] mCalibrationDewarpedToCalibrationRawY;
        private double[] mCalibrationRawToCalibrationDewarpedX;
        private double[] mCalibrationRawToCalibrationDewarpedY;
        private double[] mViewRawToViewDewarpedX;
        private double[] mViewRawToViewDewarpedY;

        public int CameraId { get; }
        public CalibrationStripFinder Finder { get; }
        /// <summary>
        /// When computed from a finder these hold 1280 and 288 entries, one per view column and
        /// row.
        /// </summary>
        public double[] ViewDewarpedToViewRawX { get; private set; }
        public double[] ViewDewarpedToViewRawY { get; private set; }

        /// <summary>
        /// Derives every table from the finder's strip columns and measured fid spacing, rescaled
        /// so fids end up targetFidSpacing apart.
        /// </summary>
        public CalibrationStripDewarpCorrected(CalibrationStripFinder finder, double targetFidSpacing, System.Drawing.Point viewOrigin)
        {
            CameraId = finder.CameraId;
            Finder = finder;
            mViewOrigin = viewOrigin;
            CalculateLookupTables(Finder.CalibrationStripSegment, Finder.FidSpacing, targetFidSpacing);
        }

        /// <summary>
        /// Takes the finder and view origin from the arguments but every table from dewarpOverride;
        /// the arrays are shared by reference, not copied.
        /// </summary>
        public CalibrationStripDewarpCorrected(CalibrationStripFinder finder, CalibrationStripDewarpCorrected dewarpOverride, System.Drawing.Point viewOrigin)
        {
            CameraId = finder.CameraId;
            Finder = finder;
            mViewOrigin = viewOrigin;
            mCalibrationDewarpedToCalibrationRawX = dewarpOverride.mCalibrationDewarpedToCalibrationRawX;
            mCalibrationDewarpedToCalibrationRawY = dewarpOverride.mCalibrationDewarpedToCalibrationRawY;
            mCalibrationRawToCalibrationDewarpedX = dewarpOverride.mCalibrationRawToCalibrationDewarpedX;
            mCalibrationRawToCalibrationDewarpedY = dewarpOverride.mCalibrationRawToCalibrationDewarpedY;
            ViewDewarpedToViewRawX = dewarpOverride.ViewDewarpedToViewRawX;
            ViewDewarpedToViewRawY = dewarpOverride.ViewDewarpedToViewRawY;
            mViewRawToViewDewarpedX = dewarpOverride.mViewRawToViewDewarpedX;
            mViewRawToViewDewarpedY = dewarpOverride.mViewRawToViewDewarpedY;
        }

        /// <summary>
        /// With no finder the calibration tables stay null, so conversions take the view-only paths
        /// and origin offsets fall back to the view origin alone.
        /// </summary>
        public CalibrationStripDewarpCorrected(int cameraId, double[] viewDewarpedToViewRawX, double[] viewDewarpedToViewRawY, System.Drawing.Point viewOrigin)
        {
            CameraId = cameraId;
            mViewOrigin = viewOrigin;
            ViewDewarpedToViewRawX = viewDewarpedToViewRawX;
            ViewDewarpedToViewRawY = viewDewarpedToViewRawY;
            mViewRawToViewDewarpedX = ReverseLookup(ViewDewarpedToViewRawX);
            mViewRawToViewDewarpedY = ReverseLookup(ViewDewarpedToViewRawY);
        }
        

        /// <summary>
        /// The order matters: the calibration-raw to calibration-dewarped tables are scaled before
        /// inverting, and the final forward tables are rebuilt from the normalized inverse so both
        /// directions agree.
        /// </summary>
        private void CalculateLookupTables(List<CalStripColumn> calStrip, double averageFidSpacing, double targetFidSpacing)
        {
            var columnErrors = CreateColumnErrors(calStrip, averageFidSpacing);

            double[] calibrationRawToCalibrationDewarpedX = CreateUnscaledDewarpLookupX(columnErrors);
            double[] calibrationRawToCalibrationDewarpedY = CreateUnscaledDewarpLookupY(columnErrors);

            double[] calibrationRawToCalibrationDewarpedScaledX = ApplyScale(calibrationRawToCalibrationDewarpedX, averageFidSpacing, targetFidSpacing);
            double[] calibrationRawToCalibrationDewarpedScaledY = ApplyScale(calibrationRawToCalibrationDewarpedY, averageFidSpacing, targetFidSpacing);

            double[] calibrationDewarpedToCalibrationRawX = ReverseLookup(calibrationRawToCalibrationDewarpedScaledX);
            double[] calibrationDewarpedToCalibrationRawY = ReverseLookup(calibrationRawToCalibrationDewarpedScaledY);

            // The view's first and last pixels in calibration coordinates; e.g. view origin X 300
            // with calibration origin X 12 gives viewRawMin.X = 288.
            var viewRawMin = FromViewRawToCalibrationRaw(0, 0);
            var viewRawMax = FromViewRawToCalibrationRaw(1279, 287);

            mCalibrationDewarpedToCalibrationRawX = Normalize(calibrationDewarpedToCalibrationRawX, viewRawMin.X, viewRawMax.X);
            // The lookup table for viewDewarped to viewRaw is simply a portion the lookup table for calibration dewarped to calibration raw.
            ViewDewarpedToViewRawX = new double[1280];
            // View column 0 corresponds to calibration column viewRawMin.X, so the view table
            // starts at that index.
            Array.Copy(mCalibrationDewarpedToCalibrationRawX, viewRawMin.X, ViewDewarpedToViewRawX, 0, 1280);

            mCalibrationDewarpedToCalibrationRawY = Normalize(calibrationDewarpedToCalibrationRawY, viewRawMin.Y, viewRawMax.Y);
            // The lookup table for viewDewarped to viewRaw is simply a portion the lookup table for calibration dewarped to calibration raw.
            ViewDewarpedToViewRawY = new double[288];
            Array.Copy(mCalibrationDewarpedToCalibrationRawY, viewRawMin.Y, ViewDewarpedToViewRawY, 0, 288);

            // Inverting the normalized tables keeps the forward tables consistent with the shifted
            // inverse tables.
            mCalibrationRawToCalibrationDewarpedX = ReverseLookup(mCalibrationDewarpedToCalibrationRawX);
            mCalibrationRawToCalibrationDewarpedY = ReverseLookup(mCalibrationDewarpedToCalibrationRawY);
        }

        /// <summary>
        /// Only columns with exactly five fids are used; the first of them becomes the reference,
        /// so its errors are zero.
        /// </summary>
        private List<ColumnError> CreateColumnErrors(List<CalStripColumn> calStrip, double averageFidSpacing)
        {
            // find first column with 5 fids detected
            var colsAndIdx = calStrip
                .Select((c, idx) => new { Col = c, Idx = idx })
                .Where(c_idx => c_idx.Col.Fids.Count == 5)
                .ToList();
            // If no column has five fids, First throws an InvalidOperationException.
            var refColumnError = new ColumnError(colsAndIdx.First().Col, colsAndIdx.First().Idx);
            var columnErrors = colsAndIdx.Select(c_idx => new ColumnError(c_idx.Col, c_idx.Idx, refColumnError, averageFidSpacing)).ToList();
            
            return columnErrors;
        }

        private double[] CreateUnscaledDewarpLookupX(List<ColumnError> columnErrors)
        {
            double[] errors = columnErrors.Select(ce => ce.ErrorX).ToArray();
            double[] midpoints = columnErrors.Select(ce => ce.AverageLocation.X).ToArray();
            // BlendErrorBetweenMidpoints expects ascending midpoints, so the columns need
            // increasing average X.
            double[] lookup = BlendErrorBetweenMidpoints(errors, midpoints, Finder.Resolution.Width);
            return lookup;
        }

         private double[] CreateUnscaledDewarpLookupY(List<ColumnError> columnErrors)
        {
            double[] midpoints = new double[5];
            double[] errors = new double[5];
            for (int r = 0; r < 5; r++)
            {
                // Each fid row's midpoint lies halfway between that row's highest and lowest Y
                // across all used columns.
                midpoints[r] = 0.5 * (
                    columnErrors.Select(ce => ce.Column.Fids[r].Center.Y).Max() +
                    columnErrors.Select(ce => ce.Column.Fids[r].Center.Y).Min()
                    );
                // A row's error is the mean of that row's Y error over all columns.
                errors[r] = columnErrors.Select(ce => ce.ErrorsY[r]).Average();
            }
            double[] lookup = BlendErrorBetweenMidpoints(errors, midpoints, Finder.Resolution.Height);
            return lookup;
        }

        /// <summary>
        /// Fills a table by holding errors.First() up to the first midpoint, interpolating linearly
        /// between consecutive midpoints, and holding errors.Last() from the last one on; midpoints
        /// must ascend and lie inside the table. E.g. midpoints 10 and 20 with errors 2 and 4 give
        /// lookup[15] = 2·0.5 + 4·0.5 = 3.
        /// </summary>
        private double[] BlendErrorBetweenMidpoints(double[] errors, double[] midpoints, int numPoints)
        {
            double[] lookup = new double[numPoints];

            // missing measurements before mipoint[0]
            for (var i=0; i <= midpoints.First(); i++)
            {
                lookup[i] = errors.First();
            }

            // interpolate between midpoints
            for (int e = 1; e < errors.Count(); e++)
            {
                double midpointA = midpoints[e - 1];
                double midpointB = midpoints[e];
                double diff = midpointB - midpointA;
                // Each segment ends at an integer midpoint with errors[e], and the next segment
                // starts there with the same value, so the overlap is harmless.
                int start = (int)Math.Ceiling(midpointA);
                for (int x = start; x <= midpointB; x++)
                {
                    double AtoBRatio = (midpointB - x) / diff;
                    lookup[x] = (errors[e - 1] * AtoBRatio) + (errors[e]*(1-AtoBRatio));
                }
            }

            // missing measurements after midpoint.Last()
            int first = (int) Math.Ceiling(midpoints.Last());
            for (int i = first; i < numPoints; i++)
            {
                lookup[i] = errors.Last();
            }

            return lookup;
        }

            /// <summary>
            /// Shifts the whole table so the values inside the index range are centred on zero;
            /// e.g. values spanning -3 to 5 give midValue 1 and become -4 to 4.
            /// </summary>
            private double[] Normalize(double[] lookup, int normalizeRangeIdxMin, int nomarlizeRangeIdxMax)
        {
            var lookupTruncated = lookup
                .Where((l, idx) => idx >= normalizeRangeIdxMin && idx <= nomarlizeRangeIdxMax)
                .OrderBy(v => v)
                .ToList();
            double midValue = (lookupTruncated.Last() + lookupTruncated.First()) / 2.0;
            double[] lookupNormalized = lookup.Select(l=>l-midValue).ToArray();
            return lookupNormalized;
        }

        /// <summary>
        /// Adds a linear ramp centred on the table's middle that stretches positions by
        /// targetFidSpacing / averageFidSpacing. E.g. 1280 entries, spacing 20 and target 22 give a
        /// factor of 0.1: -64 at index 0, 0 at 640, +63.9 at 1279.
        /// </summary>
        private double[] ApplyScale(double[] unscaledLookup, double averageFidSpacing, double targetFidSpacing)
        {
            double[] scaledLookup = new double[unscaledLookup.Length];
            for (int i = 0; i < unscaledLookup.Length; i++)
            {
                scaledLookup[i] = unscaledLookup[i] + ((i - (scaledLookup.Length / 2.0)) * ((targetFidSpacing / averageFidSpacing) - 1));
            }

            return scaledLookup;
        }

        /// <summary>
        /// Entry i sends i to i + d, so the inverse puts delta -d at position i + d and blends
        /// between those positions. E.g. d[10] = 2 places -2 at position 12.
        /// </summary>
        private double[] ReverseLookup(double[] lookupDeltas)
        {
            int numTablePoints = lookupDeltas.Length;
            var invertedDeltas = lookupDeltas.Select(d => -d).ToList();
            var coordsTo = lookupDeltas.Select((d, idx) => idx + d).ToList();

            // kludge: drop prefix 0s and suffix N-1s which create false convergent specializations.
            int first = coordsTo.FindIndex(p => p > 0);
            int last = coordsTo.FindLastIndex(p => p < numTablePoints - 1);

            // Keeps only entries from the first target above 0 through the last target below N-1.
            double[] invertedDeltasTruncated = invertedDeltas.Skip(first).Take(last - first + 1).ToArray();
            double[] coordsToTruncated = coordsTo.Skip(first).Take(last - first + 1).ToArray();
            double[] reverseLookup = BlendErrorBetweenMidpoints(invertedDeltasTruncated, coordsToTruncated, numTablePoints);
            return reverseLookup;
        }

        /// <summary>
        /// The lookup index is the rounded coordinate clamped to the table, so out-of-range points
        /// use the edge delta; the sum is then truncated toward zero, e.g. 10.7 becomes 10.
        /// </summary>
        private Point Translate(Point thePoint, double[] lookupDeltasColumns, double[] lookupDeltasRows)
        {
            var xThePoint = Math.Min(Math.Max((int)Math.Round(thePoint.X), 0), lookupDeltasColumns.Length - 1);
            var yThePoint = Math.Min(Math.Max((int)Math.Round(thePoint.Y), 0), lookupDeltasRows.Length - 1);

            var thePointTranslated = new Point(
                (int)(thePoint.X + lookupDeltasColumns[xThePoint]), 
                (int)(thePoint.Y + lookupDeltasRows[yThePoint])
                );
            return thePointTranslated;
        }

        #region Conversions

        public Point FromCalibrationRawToViewRaw(Point thePoint)
        {
            // The two origins convert between calibration-image and view coordinates; the inverse
            // is FromViewRawToCalibrationRaw. With no finder there is no calibration image, so the
            // view stands for it.
            var calibrationOrigin = Finder?.CalImage.Origin ?? mViewOrigin;
            // E.g. calibration origin X 12 and view origin X 300 turn calibration X 400 into view
            // X 112.
            var thePointTranslated = new Point(thePoint.X + calibrationOrigin.X - mViewOrigin.X, thePoint.Y + calibrationOrigin.Y - mViewOrigin.Y);
            return thePointTranslated;
        }
        /// <summary>
        /// Needs the calibration tables; instances built only from view tables have none.
        /// </summary>
        public Point FromCalibrationRawToCalibrationDewarped(Point thePoint)
        {
            var thePointTranslated = Translate(thePoint, mCalibrationRawToCalibrationDewarpedX, mCalibrationRawToCalibrationDewarpedY);
            return thePointTranslated;
        }

        /// <summary>
        /// A calibrated instance dewarps in calibration space and then shifts into view space.
        /// </summary>
        public Point FromCalibrationRawToViewDewarped(Point thePoint)
        {
            if (mCalibrationRawToCalibrationDewarpedX != null)
            {
                var thePointCalibrationDewarped = FromCalibrationRawToCalibrationDewarped(thePoint);
                var thePointTranslated = FromCalibrationRawToViewRaw(thePointCalibrationDewarped);
                return thePointTranslated;
            }
            else // dewarping has not yet been calibrated, call FromViewRawToViewDewarped() to atain early linearization estimate.
            {
                var thePointViewRaw = FromCalibrationRawToViewRaw(thePoint);
                // The calibration table is still null here, so this call takes the view-only
                // branch rather than calling back into this method.
                Point earlyLinearEstimate = FromViewRawToViewDewarped(thePointViewRaw.X, thePointViewRaw.Y);
                return earlyLinearEstimate; // this is a linearized approximation of the dewarped view, in the event dewarping calibration is not complete or in progress.
            }
        }

        /// <summary>
        /// Exact inverse of FromCalibrationRawToViewRaw; view X 0 becomes calibration X 288 with
        /// origins 300 and 12.
        /// </summary>
        public Point FromViewRawToCalibrationRaw(Point thePoint)
        {
            var calibrationOrigin = Finder?.CalImage.Origin ?? mViewOrigin;
            var thePointTranslated = new Point(thePoint.X - calibrationOrigin.X + mViewOrigin.X, thePoint.Y - calibrationOrigin.Y + mViewOrigin.Y);
            return thePointTranslated;
        }

        /// <summary>
        /// Fractional results are truncated by the int casts.
        /// </summary>
        public System.Drawing.Point FromViewRawToCalibrationRaw(int x, int y)
        {
            var point = FromViewRawToCalibrationRaw(new Point(x, y));
            var pointTranslated = new System.Drawing.Point((int)point.X, (int)point.Y);
            return pointTranslated;
        }
        /// <summary>
        /// A calibrated instance converts through calibration space; otherwise the view-only tables
        /// supplied to the third constructor are used.
        /// </summary>
        public Point FromViewRawToViewDewarped(double x, double y)
        {
            if (mCalibrationRawToCalibrationDewarpedX != null)
            {
                var thePointCalibrationRaw = FromViewRawToCalibrationRaw(new Point(x, y));
                var thePointTranslated = FromCalibrationRawToViewDewarped(thePointCalibrationRaw);
                return thePointTranslated;
            }
            else // calibration lookup not loaded, lookup only using view raw.
            {
                var thePointTranslated = Translate(new Point(x, y), mViewRawToViewDewarpedX, mViewRawToViewDewarpedY);
                return thePointTranslated;
            }
        }

        /// <summary>
        /// Uses the view tables, which every constructor fills.
        /// </summary>
        public Point FromViewDewarpedToViewRaw(Point thePoint)
        {
            var thePointTranslated = Translate(thePoint, ViewDewarpedToViewRawX, ViewDewarpedToViewRawY);
            return thePointTranslated;
        }

        /// <summary>
        /// Inverse of the view-dewarping path: undoes the dewarp first, then removes the origin
        /// offset.
        /// </summary>
        public Point FromViewDewarpedToCalibrationRaw(Point thePoint)
        {
            var thePointViewRaw = FromViewDewarpedToViewRaw(thePoint);
            var thePointTranslated = FromViewRawToCalibrationRaw(thePointViewRaw);
            return thePointTranslated;
        }
        #endregion

        /// <summary>
        /// Writes each table as its name followed by comma-separated deltas; null tables are
        /// skipped, so a view-only instance logs four tables.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            LookupTableLog(mCalibrationRawToCalibrationDewarpedX, "mCalibrationRawToCalibrationDewarpedX", info);
            LookupTableLog(mCalibrationRawToCalibrationDewarpedY, "mCalibrationRawToCalibrationDewarpedY", info);
            LookupTableLog(mCalibrationDewarpedToCalibrationRawX, "mCalibrationDewarpedToCalibrationRawX", info);
            LookupTableLog(mCalibrationDewarpedToCalibrationRawY, "mCalibrationDewarpedToCalibrationRawY", info);
            LookupTableLog(mViewRawToViewDewarpedX, "mViewRawToViewDewarpedX", info);
            LookupTableLog(mViewRawToViewDewarpedY, "mViewRawToViewDewarpedY", info);
            LookupTableLog(ViewDewarpedToViewRawX, "ViewDewarpedToViewRawX", info);
            LookupTableLog(ViewDewarpedToViewRawY, "ViewDewarpedToViewRawY", info);
            
            return info.ToString();
        }
        private void LookupTableLog(double[] lookup, string name, StringBuilder info)
        {
            if (lookup != null)
            {
                info.AppendLine($"{name}: {string.Join(",", lookup)}");
            }
        }

        /// <summary>
        /// A column's position errors against the reference column: one X error and one Y error per
        /// fid row.
        /// </summary>
        private class ColumnError
        {
            public double ErrorX;
            public double[] ErrorsY;
            public Point AverageLocation;
            public int Idx;
            public CalStripColumn Column;
            /// <summary>
            /// Reference-column constructor; the reference has zero error by definition.
            /// </summary>
            public ColumnError(CalStripColumn column, int idx)
            {
                Initialize(column, idx);
                ErrorX = 0;
                ErrorsY = new double[5];
            }

            public ColumnError(CalStripColumn column, int idx, ColumnError refColumnError, double averageFidSpacing)
            {
                Initialize(column, idx);
                
                // Mean distance between matching fids of this column and the reference; the
                // five-fid filter keeps indices aligned.
                var distSum = column.Fids.Select((f, index) => refColumnError.Column.Fids[index].Distance(f)).Average();
                // Expected distance, the column-index gap times the fid spacing, minus the
                // measured distance.
                var distFromExpected = averageFidSpacing * (idx - refColumnError.Idx)  - distSum;
                // Angle of the line from the reference's average location to this column's, used
                // to project the distance error onto X and to tilt expected Y.
                var theta = Math.Atan2(AverageLocation.Y - refColumnError.AverageLocation.Y, AverageLocation.X - refColumnError.AverageLocation.X);
                ErrorX = distFromExpected * Math.Cos(theta);

                var idxDiff = (idx - refColumnError.Idx) * averageFidSpacing;
                ErrorsY = new double[5];
                for (int r = 0; r < 5; r++)
                {
                    double yRefIdx = r * averageFidSpacing;
                    // Expected Y offset for row r, rotated by theta. E.g. theta 0, spacing 20 and
                    // reference first-fid Y 100 put row 2 at 140; a measured 138 gives error 2.
                    double yShift = yRefIdx*Math.Cos(theta) + idxDiff * Math.Sin(theta);
                    double yThisIdx = yShift + refColumnError.Column.Fids.First().Center.Y;
                    ErrorsY[r] = yThisIdx - Column.Fids[r].Center.Y;
                }
            }

            private void Initialize(CalStripColumn column, int idx)
            {
                Column = column;
                Idx = idx;
                // Centroid of the column's fids, used as the X midpoint and for the angle to the
                // reference.
                AverageLocation = new Point(column.Fids.Average(f => f.Center.X), column.Fids.Average(f=>f.Center.Y));
            }
        }
    }

    /// <summary>
    /// Straight line through two points, evaluated at any x.
    /// </summary>
    public class LinearEquation
    {
        private double mYIntercept;
        private double mSlope;
        public LinearEquation(Point point1, Point point2)
        {
            // Points with equal X give a non-finite slope through double division.
            mSlope = (point2.Y - point1.Y) / (point2.X - point1.X);
            mYIntercept = point1.Y - (mSlope * point1.X);
        }

        public double Interpolate(double x)
        {
            return mSlope * x + mYIntercept;
        }

        public int InterpolateAndRound(double x)
        {
            return (int) Math.Round(Interpolate(x));
        }
    }
}
