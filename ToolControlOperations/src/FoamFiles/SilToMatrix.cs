/*
 * Converts between silhouette run codes and a flat row-major int matrix where pixel (x, y) is at
 * index y * width + x. SilRunCodesToMatrix marks covered pixels with 255 and leaves the rest 0.
 * MatrixToSilRunCodes treats any nonzero value as covered. Converting back therefore merges strips
 * that touch: (0,3) and (3,2) return as (0,5). FillCircleInMatrix paints a disk centred in a
 * matrix of the same layout.
 */
using System;
using System.Collections.Generic;

namespace ToolControlOperations.FoamFiles
{

    public static class SilToMatrix
    {

        public const int MATRIX_FILL_VALUE = 255;

        /// <summary>
        /// Assumes RunCodes has at least Height rows and every strip satisfies Offset + Length
        /// &lt;= Width, which the parser checks while reading. A strip that went past the width
        /// would write into the next row's pixels.
        /// </summary>
        public static int[] SilRunCodesToMatrix(SilData sil)
        {
            var result = new int[sil.Height * sil.Width];
            for (var j = 0; j < sil.Height; j++)
            {
                foreach (var strip in sil.RunCodes[j])
                {
                    var index = strip.Offset + (j * sil.Width);
                    var i = strip.Length;
                    while (i-- > 0)
                    {
                        result[index++] = MATRIX_FILL_VALUE;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The centre is at (width/2, height/2) using integer division, and the test is strict.
        /// With a 5x5 matrix and radius 2, pixel (2,1) has squared distance 1 and is filled, while
        /// (2,0) has 4 and is not. Pixels outside the disk keep their old values.
        /// </summary>
        public static void FillCircleInMatrix(int[] matrix, int width, int height, int radius, int fillColor)
        {
            var halfHeight = height / 2;
            var halfWidth = width / 2;
            var roundingShift = radius * radius;
            var index = 0;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var current = ((halfHeight - y) * (halfHeight - y)) + ((halfWidth - x) * (halfWidth - x));
                    if (current < roundingShift)
                    {
                        matrix[index] = fillColor;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Scans each row left to right, opening a strip at the first nonzero pixel and closing it
        /// at the next zero or at the row's end. Row [0, 255, 255, 0, 7] gives strips (1,2) and
        /// (4,1), and an all-zero row gives an empty list.
        /// </summary>
        public static List<List<Strip>> MatrixToSilRunCodes(int[] matrix, int width, int height)
        {
            if (matrix.Length != width * height)
            {
                throw new ArgumentException("width and height dimensions do not match matrix length");
            }

            var runcodes = new List<List<Strip>>(height);
            for (var y = 0; y < height; y++)
            {
                var runcode = new List<Strip>();
                var currentStrip = new Strip();
                var inStrip = false;
                for (var x = 0; x < width; x++)
                {
                    if (matrix[y * width + x] != 0)
                    {
                        if (!inStrip)
                        {
                            currentStrip = new Strip(x, 0);
                            inStrip = true;
                        }
                        currentStrip.Length++;
                    }
                    else if (inStrip)
                    {
                        inStrip = false;
                        runcode.Add(currentStrip);
                    }
                }
                if (inStrip) runcode.Add(currentStrip);
                runcodes.Add(runcode);
            }

            return runcodes;
        }

    }
}
