/*
 * Builds a score map for a target window widened by an overscan margin on every side, from a
 * camera image in hue/chroma/intensity form. Each pixel's score is the largest of its chroma, hue
 * and intensity differences from a reference pixel, with hue wrapping around at 256. The
 * constructor first clips the widened window to the image bounds. Score cells outside the image,
 * or over invalid pixels, get 64. GetArgbPixels turns each score into a gray pixel for the base
 * image class.
 */
using System;
using System.Drawing;
using static System.Math;

namespace ToolControlOperations.FoamFiles
{
    public class ToolScoreImage : AbstractImageArray
    {
        public int[] ScoreArray;
        public int OverScanPixelsEachDirection { get; }

        public ToolScoreImage(ImageHci imageHci, Rectangle targetWindow, int overScanPixelsEachDirection, PixelHCI referenceScorePixel)
            : base(targetWindow.Width + (overScanPixelsEachDirection * 2), targetWindow.Height + (overScanPixelsEachDirection * 2))
        {
            OverScanPixelsEachDirection = overScanPixelsEachDirection;
            // Width and Height come from the base constructor as the window plus twice the
            // overscan: a 100x50 window with overscan 10 gives a 120x70 score array.
            ScoreArray = new int[Width * Height];

            // The expected window may not fit inside the image sent from the cameras

            int scoreTop = 0;
            int scoreBottom = Height;
            int scoreLeft = 0;
            int scoreRight = Width;

            // With window Y 5 and overscan 10, captureTop is -5. Capture then starts at image row
            // 0, and the first 5 score rows stay at the missing value.
            int captureTop = targetWindow.Y - overScanPixelsEachDirection;
            if (captureTop < 0)
            {
                scoreTop = -captureTop;
                captureTop = 0;
            }

            // captureBottom is the last image row wanted, inclusive. With image height 480, window
            // Y 460, height 20 and overscan 10 it is 489, so 10 rows are cut and scoreBottom drops
            // from 40 to 30.
            int captureBottom = targetWindow.Y + targetWindow.Height + overScanPixelsEachDirection - 1;
            if (captureBottom >= imageHci.Height)
            {
                scoreBottom = scoreBottom - (captureBottom - imageHci.Height + 1);
            }

            // Left and right clipping mirror top and bottom, using columns and the image width.
            int captureLeft = targetWindow.X - overScanPixelsEachDirection;
            if (captureLeft < 0)
            {
                scoreLeft = -captureLeft;
                captureLeft = 0;
            }

            int captureRight = targetWindow.X + targetWindow.Width + overScanPixelsEachDirection - 1;
            if (captureRight >= imageHci.Width)
            {
                scoreRight = scoreRight - (captureRight - imageHci.Width + 1);
            }


            // pixels not in the overscanned window are missing pixels and given a large score that will make them be labled as bad pixels.
            var scoreIndex = 0;
            // Every score starts as missing; pixels inside the image are overwritten below.
            for (var y = 0; y < Height; y++)
            {
                for (var x = 0; x < Width; x++)
                {
                    ScoreArray[scoreIndex + x] = 64;
                }
                scoreIndex = scoreIndex + Width;
            }

            // for each pixel in the image calculate area a distance score is the max of the color differences from the reference color       
            var referenceChroma = referenceScorePixel.Chroma;
            var referenceHue = referenceScorePixel.Hue;
            var referenceIntensity = referenceScorePixel.Intensity;

            // Both walks start at the first clipped row. The capture index steps by the image
            // width and the score index by the score width, because the two arrays have different
            // row lengths.
            var captureIndex = captureTop * imageHci.Width;
            scoreIndex = scoreTop * Width;

            for (var y = scoreTop; y < scoreBottom; y++)
            {
                var capX = captureIndex + captureLeft;
                var scoreX = scoreIndex + scoreLeft;  
                for (var x = scoreLeft; x < scoreRight; x++)
                {
                    var capturePixel = imageHci.Pixels[capX++];
                    if (capturePixel.IsValid)
                    {
                        var dChroma = Abs(capturePixel.Chroma - referenceChroma);

                        var dHue = Abs(capturePixel.Hue - referenceHue);
                        // Hue wraps around, so the shorter way round is used: reference 250 and
                        // pixel 5 give 245, which becomes 256 - 245 = 11.
                        if (dHue > 128) dHue = 256 - dHue;

                        var dIntensity = Abs(capturePixel.Intensity - referenceIntensity);

                        var dSum = Max(dChroma, Max(dHue, dIntensity));

                        // An exact match is raised to 1, so this constructor never stores a score
                        // of 0.
                        if (dSum == 0) ++dSum;

                        ScoreArray[scoreX++] = dSum;
                    }
                    else
                    {
                        ScoreArray[scoreX++] = 64;
                    }
                }
                captureIndex = captureIndex + imageHci.Width;
                scoreIndex = scoreIndex + Width;
            }
        }

        /// <summary>
        /// Copies the score into the blue, green and red bytes and leaves alpha 0; a score of 64
        /// becomes 0x404040.
        /// </summary>
        protected override int[] GetArgbPixels()
        {
            var argb = new int[ScoreArray.Length];
            for (var i = 0; i < ScoreArray.Length; i++)
            {
                var scoreFor8BitColor = ScoreArray[i];
                argb[i] = (scoreFor8BitColor) | (scoreFor8BitColor << 8) | (scoreFor8BitColor << 16);
            }
            return argb;
        }

    }
}
