/*
 * Runs the per-camera calibration pipeline for one calibration strip, or for a left and right
 * pair, and exposes the results as per-camera lists. The constructor wraps each finder in a
 * CalibrationStripCorrections and chains reference fids from camera to camera. It then runs, in
 * this order, horizontal alignment, dewarp, a shared average of dewarped fid spacing and the Rcp
 * step, each through a static generator that works on the corrections lists. With two strips, only
 * six chosen corrections feed the outputs. A column-start or dewarp override skips the matching
 * generation step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Common;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripAnalyzer
    {
        public List<CalibrationStripCorrections> CorrectionsLeft { get; }
        /// <summary>
        /// Null when the constructor gets no right finders; LogInfo tests for that.
        /// </summary>
        public List<CalibrationStripCorrections> CorrectionsRight { get; }

        /// <summary>
        /// Each output below has one entry per chosen camera, in the same order: one per left
        /// finder for a single strip, six for two strips.
        /// </summary>
        public int[] ColumnStarts { get; }
        public List<double[]> DewarpColumns { get; }
        public List<double[]> DewarpRows { get; }
        public List<double> FidSpacingsInDewarpedSpace { get; }
        public CameraCalibrationData.AffineTransform[] Rcps { get; }
        public List<int> CanvasOffsets { get; }
        public List<RGB> ColorGains { get; }
        /// <summary>
        /// Never cleared, so each LogInfo call appends its text after the text of earlier calls.
        /// </summary>
        private StringBuilder mLogInfo = new StringBuilder();

        /// <summary>
        /// Passes no dewarp or column-start overrides, so every generation step runs.
        /// </summary>
        public CalibrationStripAnalyzer(int[] cameraViewStartingRows, int leftPositionStripCenterInRawSpace, List<CalibrationStripFinder> leftFinders, List<CalibrationStripFinder> rightFinders = null) : this(cameraViewStartingRows, leftPositionStripCenterInRawSpace, null, null, leftFinders, rightFinders)
        { }

        public CalibrationStripAnalyzer(int[] cameraViewStartingRows, int leftPositionStripCenterInRawSpace, CalibrationStripDewarpCorrected[] dewarpOverride, int[] columnStartOverride, List<CalibrationStripFinder> leftFinders, List<CalibrationStripFinder> rightFinders = null)
        {
            // CameraId is 1-based: camera 1 reads cameraViewStartingRows[0] and, when given,
            // columnStartOverride[0]. A null override array passes null to every correction.
            CorrectionsLeft = leftFinders.Select(f => new CalibrationStripCorrections(f, cameraViewStartingRows[f.CameraId - 1], columnStartOverride?[f.CameraId - 1])).ToList();
            // Reference fids are set before any generator runs, chaining along the list in finder
            // order.
            SetReferenceFidsForStrip(CorrectionsLeft);

            List<CalibrationStripCorrections> correctionsUsed;
            if (rightFinders == null)
            {
                correctionsUsed = CorrectionsLeft;

                if (columnStartOverride == null)
                {
                    CalibrationStripHorizontalAlignmentGenerator.CalibrationStripHorizontalAlignmentCorrecteds_OneStrip(CorrectionsLeft);
                }

                if (dewarpOverride == null)
                {
                    // The target spacing is taken from the raw fid spacings of this strip's
                    // corrections.
                    CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_OneStrip(GetTargetFidSpacing(correctionsUsed), CorrectionsLeft);
                }
                else
                {
                    CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_Override(dewarpOverride, CorrectionsLeft);
                }

                // Runs after dewarp because it measures through each correction's Dewarp; every
                // camera then gets the same averaged value.
                var averageFidSpacingInDewarpedSpace = FindAverageFidSpacingInDewarpedSpace(CorrectionsLeft.Select(c => c.Dewarp));
                CorrectionsLeft.ForEach(c => c.FidSpacingInDewarpedSpace = averageFidSpacingInDewarpedSpace);

                CalibrationStripRcpCorrectedGenerator.CalibrationStripRcpCorrecteds_OneStrip(CorrectionsLeft);
            }
            else
            {
                CorrectionsRight = rightFinders.Select(f => new CalibrationStripCorrections(f, cameraViewStartingRows[f.CameraId - 1], columnStartOverride?[f.CameraId - 1])).ToList();
                SetReferenceFidsForStrip(CorrectionsRight);

                // With finders in camera order, left 0–2 are cameras 1–3 and right 1–3 are cameras
                // 4–6. Both lists need at least four entries.
                correctionsUsed = new List<CalibrationStripCorrections> { CorrectionsLeft[0], CorrectionsLeft[1], CorrectionsLeft[2], CorrectionsRight[1], CorrectionsRight[2], CorrectionsRight[3] };

                if (columnStartOverride == null)
                {
                    CalibrationStripHorizontalAlignmentGenerator.CalibrationStripHorizontalAlignmentCorrecteds_TwoStrips(CorrectionsLeft, CorrectionsRight);
                }

                if (dewarpOverride == null)
                {
                    // Only the six chosen corrections set the target spacing, though the dewarp
                    // step receives both full lists.
                    CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_TwoStrips(GetTargetFidSpacing(correctionsUsed), CorrectionsLeft, CorrectionsRight);
                }
                else
                {
                    CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_Override(dewarpOverride, CorrectionsLeft, CorrectionsRight);
                }

                // The average covers only the chosen six, but all corrections in both lists
                // receive it.
                var averageFidSpacingInDewarpedSpace = FindAverageFidSpacingInDewarpedSpace(correctionsUsed.Select(c => c.Dewarp));
                CorrectionsLeft.ForEach(c => c.FidSpacingInDewarpedSpace = averageFidSpacingInDewarpedSpace);
                CorrectionsRight.ForEach(c => c.FidSpacingInDewarpedSpace = averageFidSpacingInDewarpedSpace);

                CalibrationStripRcpCorrectedGenerator.CalibrationStripRcpCorrecteds_TwoStrips(CorrectionsLeft, CorrectionsRight);
            }

            FidSpacingsInDewarpedSpace = correctionsUsed.Select(c => c.FidSpacingInDewarpedSpace).ToList();

            // Uses the chosen cameras' Rcps, the left position strip centre and the raw fid
            // spacing of the first left correction.
            CanvasOffsets = CalibrationStripCanvasOffsetsGenerator.GetCanvasOffsets(correctionsUsed.Select(c => c.Rcp), leftPositionStripCenterInRawSpace, CorrectionsLeft[0].FidSpacingInRawSpace);
            // Each entry holds the analog red, green and blue gains of one chosen camera's
            // calibration image.
            ColorGains = correctionsUsed.Select(c => c.Finder.CalImage).Select(ci => new RGB(ci.RedGainAnalog, ci.GreenGainAnalog, ci.BlueGainAnalog)).ToList();

            ColumnStarts = correctionsUsed.Select(c => c.ViewOrigin.X).ToArray();
            DewarpColumns = correctionsUsed.Select(c => c.Dewarp.ViewDewarpedToViewRawX).ToList();
            DewarpRows = correctionsUsed.Select(c => c.Dewarp.ViewDewarpedToViewRawY).ToList();

            Rcps = correctionsUsed.Select(c => c.Rcp).ToArray();
        }

        /// <summary>
        /// Writes each left correction, then each right one if present, under a heading, with each
        /// correction's text passed through PrependAllLines with a tab.
        /// </summary>
        public string LogInfo()
        {
            mLogInfo.AppendLine("CorrectionsLeft");
            foreach (var correctionsLeft in CorrectionsLeft)
            {
                mLogInfo.AppendLine(correctionsLeft.LogInfo().PrependAllLines("\t"));
            }
            if (CorrectionsRight != null)
            {
                mLogInfo.AppendLine("CorrectionsRight");
                foreach (var correctionsRight in CorrectionsRight)
                {
                    mLogInfo.AppendLine(correctionsRight.LogInfo().PrependAllLines("\t"));
                }
            }
            
            return mLogInfo.ToString();
        }

        #region Support Functions

        /// <summary>
        /// Each correction receives the pattern index chosen by the one before it, and the first
        /// receives -1, so the order of the list matters.
        /// </summary>
        private void SetReferenceFidsForStrip(List<CalibrationStripCorrections> corrections)
        {
            var prevRefIdx = -1;
            foreach (var correction in corrections)
            {
                correction.SetReferenceFid(prevRefIdx);
                prevRefIdx = correction.ReferenceFidPatternIndex;
            }
        }

        // the midpoint of the smallest and largest raw fid spacings, so there isn't huge variations in camera dewarp spacing
        private double GetTargetFidSpacing(IEnumerable<CalibrationStripCorrections> corrections)
        {
            // Example: raw spacings 44, 47 and 45 sort to 44, 45, 47, giving (44 + 47) / 2 = 45.5.
            // An empty sequence throws at index 0.
            var sortFidSpacings = corrections.Select(c => c.FidSpacingInRawSpace).OrderBy(s => s).ToList();
            double ret = (sortFidSpacings[0] + sortFidSpacings[sortFidSpacings.Count - 1]) / 2;
            return ret;
        }

        private double FindAverageFidSpacingInDewarpedSpace(IEnumerable<CalibrationStripDewarpCorrected> dewarps)
        {
            // Each dewarp is measured on its own and the plain mean is taken, so every camera
            // counts equally.
            return dewarps.Average(d => FindFidSpacingInDewarpedSpace(d));
        }

        private double FindFidSpacingInDewarpedSpace(CalibrationStripDewarpCorrected dewarp)
        {
            // The view's edges at row 0 are mapped into calibration-raw X, so the column filter
            // below compares them with fid centres in the same space.
            var viewMinX = dewarp.FromViewRawToCalibrationRaw(0, 0).X;
            var viewMaxX = dewarp.FromViewRawToCalibrationRaw(CalibrationConstants.CameraSystem.ViewWidth, 0).X;
            // The ceiling of 31.75 gives a margin of 32 units from each view edge.
            var viewEdgeMargin = Math.Ceiling(31.75);

            // Keeps value-31 columns whose fids all lie inside the margins, along with each
            // column's position in the segment list. If no column passes, First throws.
            var linedUpValue31Columns = dewarp.Finder.CalibrationStripSegment.Select((strip, idx) => new { strip, idx })
                    .Where(x => x.strip.Value == CalibrationConstants.CalStrip.ColumnMaxValue)
                    .Where(x => x.strip.Fids.All(f => (f.Center.X > viewMinX + viewEdgeMargin)))
                    .Where(x => x.strip.Fids.All(f => (f.Center.X < viewMaxX - viewEdgeMargin))).ToList();

            var firstColumn = linedUpValue31Columns.First();
            var lastColumn = linedUpValue31Columns.Last();
            var firstColumnDewarpedFidCenters = firstColumn.strip.Fids.Select(f => f.Center).Select(c => dewarp.FromCalibrationRawToViewDewarped(c)).ToList();
            var lastColumnDewarpedFidCenters = lastColumn.strip.Fids.Select(f => f.Center).Select(c => dewarp.FromCalibrationRawToViewDewarped(c)).ToList();
            // Pairs fids by row between the first and last kept columns, averages their dewarped
            // distances, then divides by the index gap. Example: columns at indices 4 and 80 with
            // a mean distance of 3040 give 3040 / 76 = 40.
            var spacing = lastColumnDewarpedFidCenters.Select((c, idx) => Distance(c, firstColumnDewarpedFidCenters[idx])).Average();

            return spacing / (lastColumn.idx - firstColumn.idx);
        }

        public double Distance(Point a, Point b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2.0) + Math.Pow(a.Y - b.Y, 2.0));
        }

        #endregion
    }
}
