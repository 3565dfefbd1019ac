using System.Collections.Generic;
using Common;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Creation of the CalibrationStripDewarpCorrected for each camera of one or two cal strips.  Where the left
    /// and right strips share a boundary, the dewarp of a neighboring camera is reused so that both sides of the
    /// boundary are corrected alike.
    /// </summary>
    public static class CalibrationStripDewarpCorrectedGenerator
    {
        /// <summary>
        /// This generator takes one fiducial spacing and applies it to all of the cameras in one cal strip.  The
        /// idea here is that there is no horizontal alignment effort, just the raw offset in the image space.
        /// </summary>
        public static void CalibrationStripDewarpCorrecteds_OneStrip(
            double fidSpacing,
            List<CalibrationStripCorrections> strip
            )
        {
            // Assumes exactly four cameras per strip; a shorter list throws, and any extra entries
            // are ignored.
            for (int i=0; i<4; ++i)
                strip[i].CreateDewarp(fidSpacing);
        }

        /// <summary>
        /// Derive CalibrationStripDewarpCorrected's for the left and right cal strips simultaneously.
        /// </summary>
        public static void CalibrationStripDewarpCorrecteds_TwoStrips(
            double fidSpacing,
            List<CalibrationStripCorrections> leftStrip,
            List<CalibrationStripCorrections> rightStrip)
        {
            // The order matters: leftStrip[2] and rightStrip[1] must be created before the cameras
            // that reuse their results.
            leftStrip[0].CreateDewarp(fidSpacing);
            leftStrip[1].CreateDewarp(fidSpacing);
            var stitchCorrection = leftStrip[2].CreateDewarp(fidSpacing);
            // rightStrip[0] shares the boundary with leftStrip[2] and so takes that exact
            // correction. This matches the ViewOrigin linking done in the horizontal alignment.
            rightStrip[0].CreateDewarp(stitchCorrection);
            var leftRowEdgeCorrection = rightStrip[1].CreateDewarp(fidSpacing);
            // leftStrip[3] in turn takes rightStrip[1]'s correction.
            leftStrip[3].CreateDewarp(leftRowEdgeCorrection);
            rightStrip[2].CreateDewarp(fidSpacing);
            rightStrip[3].CreateDewarp(fidSpacing);
        }

        /// <summary>Derive one CalibrationStripDewarpCorrected for each strip using the overrides given.</summary>
        public static void CalibrationStripDewarpCorrecteds_Override(
            CalibrationStripDewarpCorrected[] dewarpOverride,
            List<CalibrationStripCorrections> leftStrip,
            List<CalibrationStripCorrections> rightStrip = null
            )
        {
            // The override array is indexed by 1-based CameraId, so it must cover every camera id
            // in both strips.
            leftStrip
                .ForEach(s => s.CreateDewarp(dewarpOverride[s.Finder.CameraId - 1]));

            if (rightStrip != null)
                rightStrip
                    .ForEach(s => s.CreateDewarp(dewarpOverride[s.Finder.CameraId - 1]));
        }

    }
}
