/*
 * Turns a raw Bayer mosaic from a CalibrationImage into one packed RGB int per pixel.
 * CalibrationImageDebayered walks the image with a BayerIndices cursor that starts at index 0 and
 * moves one pixel per step. At each step the cursor's Color decides which channel the raw sample
 * is, and the cursor's neighbour offsets supply the samples that are averaged for the other two
 * channels. Pixels classed as Invalid, and the unvisited last row, stay 0. The result is built
 * once, in the constructor.
 */
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationImageDebayered
    {
        /// <summary>
        /// Packed pixels in row-major order, one per raw sample: red is shifted left 16 bits, green
        /// left 8 and blue is unshifted, with no alpha set.
        /// </summary>
        public int[] ImageData { get; }

        public CalibrationImageDebayered(CalibrationImage calImage)
        {
            ImageData = CreateImageData(calImage);
        }

        int[] CreateImageData(CalibrationImage calImage)
        {
            // Entries the loop never writes keep the default 0, which is black.
            var image = new int[calImage.Resolution.Width * calImage.Resolution.Height];
            var indices = new BayerIndices(calImage.Resolution.Width, calImage.Resolution.Height);
            // The counter and the cursor move in lockstep: both start at 0 and each pass ends with
            // Advance, so indices.MiddleCenter always equals i. The bound stops before the last
            // row, so that row is never visited and stays 0.
            for (int i = indices.MiddleCenter; i < image.Length - calImage.Resolution.Width; ++i)
            {
                int red, green, blue;
                // Blue and red sites take green from the four edge neighbours and the opposite
                // colour from the four diagonals. Averages use integer division and truncate, e.g.
                // 10+11+11+11 = 43 and 43/4 = 10.
                switch (indices.Color)
                {
                    case BayerIndices.PixelColor.Blue:
                        blue = calImage.ImageData_Raw[indices.MiddleCenter];
                        green = (
                            calImage.ImageData_Raw[indices.UpperCenter] +
                            calImage.ImageData_Raw[indices.LowerCenter] +
                            calImage.ImageData_Raw[indices.MiddleLeft] +
                            calImage.ImageData_Raw[indices.MiddleRight]
                            ) / 4;
                        red = (
                            calImage.ImageData_Raw[indices.UpperLeft] +
                            calImage.ImageData_Raw[indices.UpperRight] +
                            calImage.ImageData_Raw[indices.LowerLeft] +
                            calImage.ImageData_Raw[indices.LowerRight]
                            ) / 4;
                        break;
                    case BayerIndices.PixelColor.Red:
                        red = calImage.ImageData_Raw[indices.MiddleCenter];
                        green = (
                            calImage.ImageData_Raw[indices.UpperCenter] +
                            calImage.ImageData_Raw[indices.LowerCenter] +
                            calImage.ImageData_Raw[indices.MiddleLeft] +
                            calImage.ImageData_Raw[indices.MiddleRight]
                            ) / 4;
                        blue = (
                            calImage.ImageData_Raw[indices.UpperLeft] +
                            calImage.ImageData_Raw[indices.UpperRight] +
                            calImage.ImageData_Raw[indices.LowerLeft] +
                            calImage.ImageData_Raw[indices.LowerRight]
                            ) / 4;
                        break;
                    // A Green1 site is on an even row, so its vertical neighbours are odd-row,
                    // odd-column sites (red) and its horizontal neighbours are blue; Green2 is the
                    // mirror case.
                    case BayerIndices.PixelColor.Green1:
                        green = calImage.ImageData_Raw[indices.MiddleCenter];
                        red = (
                            calImage.ImageData_Raw[indices.UpperCenter] +
                            calImage.ImageData_Raw[indices.LowerCenter]
                            ) / 2;
                        blue = (
                            calImage.ImageData_Raw[indices.MiddleRight] +
                            calImage.ImageData_Raw[indices.MiddleLeft]
                            ) / 2;
                        break;
                    case BayerIndices.PixelColor.Green2:
                        green = calImage.ImageData_Raw[indices.MiddleCenter];
                        blue = (
                            calImage.ImageData_Raw[indices.UpperCenter] +
                            calImage.ImageData_Raw[indices.LowerCenter]
                            ) / 2;
                        red = (
                            calImage.ImageData_Raw[indices.MiddleRight] +
                            calImage.ImageData_Raw[indices.MiddleLeft]
                            ) / 2;
                        break;
                    // Invalid pixels get black without reading any neighbour, so the top row and
                    // column 0 never read negative indices.
                    default:
                        green = 0;
                        red = 0;
                        blue = 0;
                        break;
                }
                // Example: red 200, green 100 and blue 50 give 200·65536 + 100·256 + 50 =
                // 13132850, which is 0xC86432.
                image[indices.MiddleCenter] = (red << 16) | (green << 8) | blue;
                indices.Advance();
            }
            return image;
        }
    }

    /// <summary>
    /// A cursor over a row-major image: MiddleCenter is the current linear index, and the other
    /// eight properties are its 3×3 neighbours, found by adding ±1 for columns and ±width for rows.
    /// No bounds are checked, so callers decide which neighbours may be read.
    /// </summary>
    public class BayerIndices
    {

        #region Properties

        public enum PixelColor
        {
            Blue = 0,
            Red,
            Green1,
            Green2,
            Invalid,
        }

        private int mHorizontalResolution;
        private int mVerticalResolution;

        public int MiddleCenter { get; private set; }

        public int MiddleLeft { get { return MiddleCenter - 1; } }

        public int MiddleRight { get { return MiddleCenter + 1; } }

        public int UpperCenter { get { return MiddleCenter - mHorizontalResolution; } }

        public int UpperLeft { get { return MiddleCenter - mHorizontalResolution - 1; } }

        public int UpperRight { get { return MiddleCenter - mHorizontalResolution + 1; } }


        public int LowerCenter { get { return MiddleCenter + mHorizontalResolution; } }

        public int LowerLeft { get { return MiddleCenter + mHorizontalResolution - 1; } }

        public int LowerRight { get { return MiddleCenter + mHorizontalResolution + 1; } }

        /// <summary>
        /// Maps a position to its site in the repeating 2×2 pattern: on an even row, even columns
        /// are Blue and odd columns are Green1; on an odd row, odd columns are Red and even columns
        /// are Green2.
        /// </summary>
        public static PixelColor GetPixelColor(int column, int row)
        {
            // Bayer Pattern
            if (row % 2 == 0)
            {
                if (column % 2 == 0)
                {
                    return PixelColor.Blue;
                }
                else
                {
                    return PixelColor.Green1;
                }
            }
            else
            {
                if (column % 2 == 1)
                {
                    return PixelColor.Red;
                }
                else
                {
                    return PixelColor.Green2;
                }
            }
        }

        public PixelColor Color
        {
            get
            {
                // Row is index / width and column is index % width; e.g. width 8 and index 19 give
                // row 2 and column 3, an even row with an odd column, so Green1.
                int quotient = MiddleCenter / mHorizontalResolution;
                int remainder = MiddleCenter % mHorizontalResolution;

                // If test is for the indices, which are on the border,
                // we set it as invalid.  We don't care, because the
                // indices are not used in the calculation.
                if ((quotient == 0 || remainder == 0) ||
                    (quotient == mVerticalResolution) ||
                    (remainder == mHorizontalResolution))
                    return PixelColor.Invalid;

                return GetPixelColor(remainder, quotient);
            }
        }
        #endregion

        #region Public members
        public BayerIndices(int horizontalResolution, int verticalResolution)
        {
            mHorizontalResolution = horizontalResolution;
            mVerticalResolution = verticalResolution;
            MiddleCenter = 0;
        }

        /// <summary>
        /// Moves one pixel right; because the index is linear, the end of a row wraps to column 0
        /// of the next row.
        /// </summary>
        public void Advance()
        {
            ++MiddleCenter;
        }
        #endregion
    }
}
