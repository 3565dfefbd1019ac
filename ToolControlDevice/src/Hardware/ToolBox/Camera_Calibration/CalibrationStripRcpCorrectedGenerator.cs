using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Generate a list of CalibrationStripRcpCorrecteds, using multiple overridable options.
    /// </summary>
    public static class CalibrationStripRcpCorrectedGenerator
    {
        /// <summary>
        /// Generate one CalibrationStripRcpCorrected per strip for a single ALE's cal strip, in one call.
        /// </summary>
        public static void CalibrationStripRcpCorrecteds_OneStrip(
            List<CalibrationStripCorrections> strip,
            CameraCalibrationData.AffineTransform[] rcpOverride = null)
        {
            // Without an override, the first camera becomes the master and every other camera is
            // anchored to it.
            if (rcpOverride == null)
            {
                // We're doing a full calibration where there is no rcpOverride given; or
                // we're just doing a mini cal strip without need for colObloique nor colGain.
                var masterRcp = strip.First().CreateRcp();
                foreach (var s in strip.Skip(1))
                    s.CreateRcp(masterRcp);
                return;
            }

            // Override values are taken per camera, by position, for four cameras.
            for (int i=0; i<4; ++i)
                strip[i].CreateRcp(rcpOverride[i]);
        }

        /// <summary>
        /// Generate two CalibrationStripRcpCorrecteds at once, also using a master CalibrationStripRcpCorrected.
        /// </summary>
        /// <param name="leftStrip"></param>
        /// <param name="rightStrip"></param>
        /// <param name="rcpOverride"></param>
        public static void CalibrationStripRcpCorrecteds_TwoStrips(
            List<CalibrationStripCorrections> leftStrip,
            List<CalibrationStripCorrections> rightStrip,
            CameraCalibrationData.AffineTransform[] rcpOverride = null)
        {
            // Translate the rcpOverride into ready-to-fly corrections.
            if (rcpOverride != null)
            {
                for (int i=0; i<4; ++i)
                {
                    leftStrip[i].CreateRcp(rcpOverride[i]);
                    // The right strip's overrides start at offset
                    // CAL_STRIP_RIGHT.CameraIds.First() - 1.
                    rightStrip[i].CreateRcp(rcpOverride[i + CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.First() - 1]);
                }
                return;
            }

            // Generate the full-calibration corrections by overlapping the strips into one.  This is
            // required when we don't have an rcpOverride for the full calibration to fly.
            var leftAnchor = leftStrip[0].CreateRcp();
            var leftCam2Rcp = leftStrip[1].CreateRcp(leftAnchor);
            var leftCam3Rcp = leftStrip[2].CreateRcp(leftAnchor);
            var leftCam4Rcp = leftStrip[3].CreateRcp(leftAnchor);

            var rightAnchor = rightStrip[0].CreateRcp();
            // The right cameras are tied to the left strip's frame through leftCam3Rcp.
            var rightCam6Rcp = rightStrip[1].CreateRcp(rightAnchor, leftCam3Rcp);
            var rightCam7Rcp = rightStrip[2].CreateRcp(rightAnchor, leftCam3Rcp);
            var rightCam8Rcp = rightStrip[3].CreateRcp(rightAnchor, leftCam3Rcp);

            // We do not need to touch the overlapping image even though we have two CalibrationStripRcpCorrecteds
            // for it, nor the various column widths for the various left/right ROIs, because this overlap is
            // only on the bottom row, and we do not fly columns across bottom row boundaries.  So only the
            // rowWidths (for the bottom row) matter, and only the anchor matters to fly that bottom row.

            rightAnchor.LoadAffine(leftCam3Rcp);
        }
    }
}
