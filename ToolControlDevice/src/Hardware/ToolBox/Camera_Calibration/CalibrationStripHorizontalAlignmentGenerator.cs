using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// The critical column start is determined here for each camera.  The ColumnStart will always be equal to
    /// (an integer) multiple of 4.
    /// </summary>
    public static class CalibrationStripHorizontalAlignmentGenerator
    {
        /// <summary>
        /// The minimum overlap, in fids, between neighbouring cameras' ROIs.
        /// </summary>
        private const int OVERLAP_MINIMUM_IN_FIDS = 2;
        /// <summary>
        /// Here we derive the column starts for a single strip.  The reference fid is assumed to the same across
        /// all cameras.  Hence the column starts must follow the same pattern (though they may not necessarily
        /// adhere strictly the +1 progression).  In each direction, the overlap with the neighboring camera's ROI
        /// must be at least OVERLAP_MINIMUM_IN_FIDS (2).
        /// </summary>
        /// <param name="strip"></param>
        /// <param name="columnStartOverride">Four numbers to use instead of calculating the ColumnStarts.</param>
        public static void CalibrationStripHorizontalAlignmentCorrecteds_OneStrip (
            List<CalibrationStripCorrections> strip,
            int[] columnStartOverride = null
            )
        {
            if (columnStartOverride != null)
            {
                // The override holds one value per camera; the first four values are used.
                for (int i=0; i<4; ++i)
                    strip[i].CreateHorizontalAlignment(columnStartOverride[i]);
                return;
            }

            strip.ForEach(s => s.CreateHorizontalAlignment());

            // The length is the left strip's last camera id, so one slot per camera, assuming ids
            // run from 1 upward.
            var columnStarts = new double[CalibrationConstants.CAL_STRIP_LEFT.CameraIds.Last()];
            // The shifts array is a sequence of fiducial spacings, with the fiducial offscreen left likely having
            // a value like -1.8 (1.8 fid spacings to the left of where the pattern index zero should go), then
            // incrementing by one FreeFidSpacing for each camera (so the rightmost being near 4).  Negatives
            // and positives are the same regardless of which horizontal direction we head, because we only use
            // a FreeFidSpacing of one in the cal strip direction, and we try to have the proper number of columns
            // on each side of the free fid (approximately), so that when we come back with the precise FreeFidSpacing
            // equal to the fiducial spacing in the same direction, we have an excess of a handful of columns each
            // way and same across cameras.

            // LEFT/RIGHT DIRECTION FIRST:
            //  Left --> Right (note: i is the 1-relative camera index!).
            for (int i=1; i<=columnStarts.Length; ++i)
            {
                var camIdx = i - 1;
                var leftSegment = camIdx > 0 ? strip[camIdx-1] : null;
                var rightSegment = strip[i-1];
                // The leftward shift grows by the missing overlap with the camera already placed
                // to the left. The first camera has no left neighbour, so its plusGap is 0.
                columnStarts[i-1] -= GetGap(leftSegment, rightSegment, columnStarts);
            }
            //  Right --> Left.
            for (int i=columnStarts.Length; i>=1; --i)
            {
                var leftSegmentCamIdx = i + 1;
                var leftSegment = strip[i-1];
                var rightSegment = leftSegmentCamIdx <= columnStarts.Length ? strip[leftSegmentCamIdx-1] : null;
                // The second pass pushes back rightward wherever the right neighbour, as shifted
                // now, still lacks overlap. Both passes read the live array, so their order
                // affects the result.
                columnStarts[i-1] += GetGap(leftSegment, rightSegment, columnStarts);
            }

            // Now we have columnStarts as the left-right average correction.
            StoreColumnStarts(strip, columnStarts);
        }

        /// <summary>
        /// Here we derive the column starts for a two strips simultaneously.  The reference fid is assumed equal
        /// across both, but that the bit patterns at each PatternIndex may differ between them.
        /// </summary>
        /// <param name="leftStrip"></param>
        /// <param name="rightStrip"></param>
        /// <param name="columnStartOverride">Numbers to use instead of calculating the ColumnStarts.</param>
        public static void CalibrationStripHorizontalAlignmentCorrecteds_TwoStrips(
            List<CalibrationStripCorrections> leftStrip,
            List<CalibrationStripCorrections> rightStrip,
            int[] columnStartOverride = null
            )
        {
            // This path assigns to existing HorizontalAlignment objects, so
            // CreateHorizontalAlignment must already have run on every camera. The right strip's
            // values sit at offset CAL_STRIP_RIGHT.CameraIds.First() - 1.
            if (columnStartOverride != null)
            {
                for (int i=0; i<4; ++i)
                {
                    leftStrip[i].HorizontalAlignment.ColumnStart = columnStartOverride[i];
                    rightStrip[i].HorizontalAlignment.ColumnStart = columnStartOverride[i+CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.First()-1];
                }
                return;
            }

            leftStrip
                .ForEach(s => s.CreateHorizontalAlignment());
            rightStrip
                .ForEach(s => s.CreateHorizontalAlignment());

            // Sized by the right strip's last camera id, so it covers the cameras of both strips.
            var columnStarts = new double[CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.Last()];
            // The shifts array is a sequence of fiducial spacings, with the fiducial offscreen left likely having
            // a value like -1.8 (1.8 fid spacings to the left of where the pattern index zero should go), then
            // incrementing by one FreeFidSpacing for each camera (so the rightmost being near 4).  Negatives
            // and positives are the same regardless of which horizontal direction we head, because we only use
            // a FreeFidSpacing of one in the cal strip direction, and we try to have the proper number of columns
            // on each side of the free fid (approximately), so that when we come back with the precise FreeFidSpacing
            // equal to the fiducial spacing in the same direction, we have an excess of a handful of columns each
            // way and same across cameras.
            var rightFirstCameraId = rightStrip.First().Finder.CameraId;

            // LEFT/RIGHT DIRECTION FIRST:
            //  Left --> Right (note: i is the 1-relative camera index!).
            for (int i=1; i<=columnStarts.Length; ++i)
            {
                var camIdx = i - 1;
                CalibrationStripCorrections leftSegment = null,
                                            rightSegment = null;

                // Cameras 1 to 3 are treated as left-strip cameras. Later ids index rightStrip
                // relative to its first CameraId.
                if (i < 4)  // Inside the left strip.
                {
                    rightSegment = leftStrip[i-1];
                    if (camIdx > 0)  
                        leftSegment = leftStrip[camIdx-1];
                }

                else        // Inside the right strip.
                {
                    leftSegment = rightStrip[camIdx-rightFirstCameraId];
                    if (i <= columnStarts.Length)
                        rightSegment = rightStrip[i-rightFirstCameraId];
                }

                columnStarts[i-1] -= GetGap(leftSegment, rightSegment, columnStarts);
            }

            //  Right --> Left.
            for (int i=columnStarts.Length; i>=1; --i)
            {
                var leftSegmentCamIdx = i+1;

                CalibrationStripCorrections leftSegment = null,
                                            rightSegment = null;

                if (leftSegmentCamIdx < 4)
                {
                    rightSegment = leftStrip[leftSegmentCamIdx-1];
                    if (i > 0)
                        leftSegment = leftStrip[i-1];
                }

                else
                {
                    leftSegment = rightStrip[i-rightFirstCameraId];
                    if (leftSegmentCamIdx <= columnStarts.Length)
                        rightSegment = rightStrip[leftSegmentCamIdx-rightFirstCameraId];
                }

                columnStarts[i-1] += GetGap(leftSegment, rightSegment, columnStarts);
            }
            // Now we have columnStarts as the left-right average correction.

            StoreColumnStarts(leftStrip.Union(rightStrip).ToList(), columnStarts);

            // Slave the two sets together along their shared boundary.
            leftStrip[3].ViewOrigin = rightStrip[1].ViewOrigin;
            // These are set after StoreColumnStarts, so the boundary cameras' origins override
            // what their own ColumnStart would give.
            rightStrip[0].ViewOrigin = leftStrip[2].ViewOrigin;
        }

        /// <summary>
        /// Compare the range of visible pattern indexes of one column of one camera segment against the range of
        /// one column of the  camera segment immediately adjacent.
        /// </summary>
        /// <param name="leftSegment">Left and Right are relative to the screen, not the cal strip!</param>
        /// <param name="rightSegment"></param>
        /// <param name="shifts">Number of fids to shift the origin from its ideal spot as indicated by the 
        /// pattern index sequence.  These shifts may include fractional values.</param>
        /// <returns>
        /// Gap between leftSegment's max pattern index, and rightSegment's min pattern index, plus the minimum
        /// overlap, never less than zero.
        /// </returns>
        private static double GetGap(CalibrationStripCorrections leftSegment, CalibrationStripCorrections rightSegment, double[] shifts)
        {
            // With no right neighbour, 84 is used as the left-edge pattern index, so the last
            // camera is compared against a fixed limit.
            var minusGap = (rightSegment == null)
                ? 84
                : rightSegment.HorizontalAlignment.GetRoiLeftEdgePatternIndex(shifts[rightSegment.Finder.CameraId-1]);
            var plusGap = (leftSegment == null)
                ? 0
                : leftSegment.HorizontalAlignment.GetRoiRightEdgePatternIndex(shifts[leftSegment.Finder.CameraId-1]);
            // Example: minusGap 10, plusGap 11 gives 2 + 10 - 11 = 1 fid of shift needed. A
            // negative result means there is already enough overlap, so 0 is returned.
            var gap = OVERLAP_MINIMUM_IN_FIDS + minusGap - plusGap;

            return Math.Max(0,gap);
        }

        /// <summary>
        /// The locally tracked shifts have done the math to establish that there is enough overlap in the horizontal
        /// direction between all the cameras; but we have not stored the new origins where the cal strip pattern
        /// index zero will begin.  Here we store them as each camera's ColumnStart.
        /// </summary>
        private static void StoreColumnStarts(List<CalibrationStripCorrections> strip, double[] shiftsInFids)
        {
            foreach (var s in strip)
            {
                // Shifts are a fraction of the fidSpacing.
                double shiftCol = shiftsInFids[s.Finder.CameraId-1];

                // To get from shifts to the column start in camera resolution space:
                //  +  We take the fidSpacing * shift to get the column shift in image space.
                //  +  We add half the difference between the image width and the 1280 stored columns.
                //  +  We add where the image columns start, which will usually be zero.
                double _columnStartInXResolutionSpace = shiftCol * s.Finder.FidSpacing +
                        (s.Finder.Resolution.Width - 1280) / 2d +
                        s.Finder.CalImage.Origin.X;
                // Round to the nearest multiple of 4 (because of 2x2 demosaicing).

                s.HorizontalAlignment.ColumnStart = 4*(int)Math.Round(_columnStartInXResolutionSpace/4);
            }
        }
    }
}
