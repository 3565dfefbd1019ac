/*
 * Holds the fixed dimensions, view and ROI sizes, strip patterns and camera groupings that the
 * calibration code reads. Fid.GetApproximatePixelSpacing combines Fid and Mechanical values to
 * estimate the pixel gap between neighbouring fids at a given drawer position. The
 * horizontal-alignment code uses the CameraSystem sizes to centre the ROI in each image. The four
 * strip instances at the bottom pair a strip kind with the cameras that see it: the left strips
 * span cameras 1 to 4 and the right ones 3 to 6, so cameras 3 and 4 see both.
 */
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public static class CalibrationConstants
    {
        public static class Fid
        {
            public const double Width_mm = 6;
            public const double Spacing_mm = 9;
            /// <summary>
            /// 6 / 9, about 0.667: the fid width as a fraction of its centre-to-centre spacing.
            /// </summary>
            public const double DiameterToSpacingRatio = Width_mm / Spacing_mm;

            /// <summary>
            /// Expected pixel spacing at drawer position 0, the reference value that the method
            /// below scales.
            /// </summary>
            private const double TypicalSpacingInPixelsTopDrawerPosition = 48;

            /// <summary>
            /// Scales the reference spacing inversely with distance from the camera. Position 0
            /// gives a distance of 23.5 and returns 48; position 1 gives 2 + 23.5 = 25.5 and
            /// returns 48 × 23.5 / 25.5 ≈ 44.2.
            /// </summary>
            public static double GetApproximatePixelSpacing(int drawerPosition)
            {
               double distanceFromCameraToSectionTop = drawerPosition * Mechanical.DrawerPositionHeight + Mechanical.TypicalDistanceFromCameraToTopFoam;
               return TypicalSpacingInPixelsTopDrawerPosition * Mechanical.TypicalDistanceFromCameraToTopFoam / distanceFromCameraToSectionTop;
            }
        }

        public class HorizontalStrip
        {
            /// <summary>
            /// Matches the four camera IDs given to each strip instance below.
            /// </summary>
            public const int NumCameras = 4;

            public int[] CameraIds;
        }

        public class CalStrip : HorizontalStrip
        {
            public const int NumColumns = 85;
            public const int NumRows = 5;
            public const int NumFidsPerColumnMin = 4;
            /// <summary>
            /// The analyzer, alignment and Rcp code measure strip angle and spacing only from
            /// columns whose value equals this.
            /// </summary>
            public const int ColumnMaxValue = 31;

            public static readonly int[] Pattern = new List<int>{31, 31, 15, 31, 31, 31, 31, 23, 31, 31, 31, 31, 27, 31, 31, 31, 31, 29, 31, 31, 31, 31, 30, 31, 31, 31, 31, 29, 31, 31, 31, 31, 27, 31, 31, 31, 31, 23, 31, 31, 31, 31, 15, 31, 31, 31,
                31, 23, 31, 31, 31, 31, 27, 31, 31, 31, 31, 29, 31, 31, 31, 31, 30, 31, 31, 31, 31, 29, 31, 31, 31, 31, 27, 31, 31, 31, 31, 23, 31, 31, 31, 31, 15, 31, 31}.ToArray();
        }

        public static class PositionStrip
        {
            public static readonly int[] POSITION_STRIP_PATTERN = new List<int>{3, 3, 3, 3, 1, 3, 1, 3, 3, 3, 2, 3, 2, 3, 3, 1, 1, 3, 3, 1, 2, 3, 3, 2, 1, 3, 3, 2, 2, 3, 1, 3, 2, 3, 1, 1, 1, 1, 3, 1, 1, 2, 3, 1, 2, 1, 2, 1, 3, 1, 2, 2, 3, 2, 1, 1, 3,
                2, 1, 2, 3, 2, 2, 1, 3, 2, 2, 2, 1, 1}.ToArray();
        }

        public static class CameraSystem
        {
            public const int ViewHeight = 288;
            public const int ViewWidth = 1280;
            /// <summary>
            /// The 1152-wide ROI inside the 1280-wide view leaves 64 columns on each side when it
            /// is centred horizontally.
            /// </summary>
            public const int RoiHeight = 256;
            public const int RoiWidth = 1152;
        }
        public static class Mechanical
        {
            public const double TypicalDistanceFromCameraToTopFoam = 23.5;
            public const double DrawerPositionHeight = 2;
        }

        public static readonly HorizontalStrip WHITE_STRIP_LEFT = new HorizontalStrip { CameraIds = new[] { 1, 2, 3, 4 } };
        /// <summary>
        /// When finders are listed in camera order, the two-strip analysis takes camera 3 from the
        /// left strip and camera 4 from the right strip.
        /// </summary>
        public static readonly HorizontalStrip WHITE_STRIP_RIGHT = new HorizontalStrip { CameraIds = new[] { 3, 4, 5, 6 } };
        public static readonly CalStrip CAL_STRIP_LEFT = new CalStrip { CameraIds = new[] { 1, 2, 3, 4 } };
        public static readonly CalStrip CAL_STRIP_RIGHT = new CalStrip { CameraIds = new[] { 3, 4, 5, 6 } };
    }
}
