/*
 * Finds circular fiducial marks in a calibration image. The constructor runs the whole pipeline
 * once: it debayers the image, reduces each pixel to an average intensity, and thresholds each
 * pixel against a local window sized from the expected mark spacing. It then flood-fills the
 * thresholded pixels into blobs and keeps those whose extent and circularity fit. Every blob of
 * plausible size is also recorded in ValidSizedBlobs before the circularity check, so that list
 * contains all of FidCandidates. The intermediate images stay exposed as properties for logging
 * and display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    using ToolControlDevice.Hardware.Commands;

    public class FidSearcher
    {
        /// <summary>
        /// Blobs whose perimeter squared exceeds 16 times their pixel count are rejected after the
        /// size check.
        /// </summary>
        private const double FID_CIRCULARITY_MAX = 16;
        /// <summary>
        /// Allowed fractional deviation of both extent axes from the expected mark size; with an
        /// expected size of 20, the window is 13.4 to 26.6.
        /// </summary>
        private const double FID_DIAMETER_ERROR_PERCENTAGE = 0.33;
        /// <summary>
        /// Windows whose brightest and darkest values differ by less than this leave their centre
        /// pixel false, so flat regions produce no blobs.
        /// </summary>
        private const int CONTRAST_MINIMUM = 40;

        public List<FidCandidate> FidCandidates { get; private set; }
        /// <summary>
        /// Filled as a side effect of the flood fill during construction.
        /// </summary>
        public List<FidCandidate> ValidSizedBlobs { get; } = new List<FidCandidate>();

        public int[] AverageColorImageData { get; }
        public Size Resolution { get; }

        public bool[] ThresholdedImageData { get; }

        public FidSearcher(CalibrationImage calImage, double expectedFidSpacingPixels)
        {
            this.Resolution = calImage.Resolution;

            // Convert all image data to a single color intensity value - using average color
            var debayerImage = new CalibrationImageDebayered(calImage).ImageData;
            // Sums the red, green and blue bytes of each packed value and divides by three using
            // integer division; for example, 0xFF8000 gives (255 + 128 + 0) / 3 = 127.
            this.AverageColorImageData = debayerImage.Select(d => (((d & 0xFF0000) >> 16) + ((d & 0x00FF00) >> 8) + (d & 0x0000FF)) / 3).ToArray();

            this.ThresholdedImageData = this.ThresholdCalImage(this.AverageColorImageData, expectedFidSpacingPixels);

            // Find FID candidates
            this.FidCandidates = FindFidCandidates(this.ThresholdedImageData, expectedFidSpacingPixels);
        }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"# {nameof(this.ThresholdedImageData)}: {this.ThresholdedImageData.Count(d => d)}");
            info.Append($"# {nameof(this.ValidSizedBlobs)}: {this.ValidSizedBlobs.Count}");
            info.Append($"# {nameof(this.FidCandidates)}: {this.FidCandidates.Count}");
            return info.ToString();
        }

        private bool[] ThresholdCalImage(int[] monochromeImageData, double expectedFidSpacing)
        {
            // We will set each pixel true or false based on if it is above or below
            // the local average of the surrounding pixels.
            var thresholdedPixels = new bool[monochromeImageData.Count()];

            // The window is one mark spacing wide along the flat pixel array, so it runs along
            // rows and continues across row ends. A spacing of 30.4 gives a window of 30 values,
            // with the judged pixel 15 positions in.
            var localPixelsCount = (int)Math.Round(expectedFidSpacing);
            var halfLocalPixelsCount = localPixelsCount / 2;
            // Pixels in the first half window, and in the final stretch the loop never centres on,
            // stay false.
            for (int i = 0; i < thresholdedPixels.Length - localPixelsCount; i++)
            {
                var localPixels = new int[localPixelsCount];
                Array.Copy(monochromeImageData, i, localPixels, 0, localPixelsCount);
                var localMax = localPixels.Max(p => p);
                var localMin = localPixels.Min(p => p);
                if (localMax - localMin < CONTRAST_MINIMUM)
                {
                    continue;
                }
                // Uses the midpoint of the local range rather than the mean; values ranging from
                // 20 to 200 give 110.
                var localAverage = (localMax + localMin) / 2;

                // Threshold the pixel
                thresholdedPixels[i + halfLocalPixelsCount] = monochromeImageData[i + halfLocalPixelsCount] > localAverage;
            }

            return thresholdedPixels;
        }

        private List<FidCandidate> FindFidCandidates(bool[] thresholdedPixels, double expectedFidSpacing)
        {
            // Marks are taken to be two thirds of the spacing across, so a spacing of 30 gives an
            // expected size of 20 pixels.
            var expectedFidSize = expectedFidSpacing * (2.0 / 3.0);
            var visitedPixels = new bool[thresholdedPixels.Length];
            var fidCandidates = new List<FidCandidate>();

            // Every index is tried as a seed, and pixels already swept into an earlier blob or not
            // thresholded yield null.
            for (int i = 0; i < visitedPixels.Length; ++i)
            {
                FidCandidate candidate = this.GetFidCandidate(i, visitedPixels, thresholdedPixels, expectedFidSize);
                if (candidate != null)
                {
                    fidCandidates.Add(candidate);
                }
            }

            return fidCandidates;
        }

        private FidCandidate GetFidCandidate(int startingIndex, bool[] visited, bool[] thresholded, double expectedFidSize)
        {
            if (visited[startingIndex] || !thresholded[startingIndex])
            {
                return null;
            }

            // Iterate until we get the full candidate
            var freshCandidatePixels = new List<int> { startingIndex };
            var perimeter = 0;
            // Breadth-first flood fill over neighbours at index minus and plus one and minus and
            // plus one row width. The plus and minus one steps are bounded only by the array ends,
            // so they link the last pixel of a row with the first pixel of the next.
            var queue = new Queue<int>();
            queue.Enqueue(startingIndex);
            while (queue.Count > 0)
            {
                var test = queue.Dequeue();
                var neighbors = new List<int>();
                if (test >= 1)
                {
                    neighbors.Add(test - 1);
                    if (test >= this.Resolution.Width)
                    {
                        neighbors.Add(test - this.Resolution.Width);
                    }
                }

                if (test + 1 < visited.Length)
                {
                    neighbors.Add(test + 1);
                    if (test + this.Resolution.Width < visited.Length)
                    {
                        neighbors.Add(test + this.Resolution.Width);
                    }
                }

                // Each dequeued pixel adds at most one to the perimeter, however many of its
                // neighbours are false.
                bool perimeterAdded = false;
                foreach (var n in neighbors)
                {
                    if (thresholded[n])
                    {
                        if (visited[n]) continue;

                        visited[n] = true;
                        queue.Enqueue(n);
                        freshCandidatePixels.Add(n);
                    }
                    // If the pixel is not thresholded, this is a perimeter pixel
                    else
                    {
                        perimeterAdded = true;
                    }
                }

                if (perimeterAdded)
                {
                    ++perimeter;
                }
            }

            // The perimeter passed here counts boundary pixels, not edge length.
            var freshCandidate = new FidCandidate(freshCandidatePixels, this.Resolution.Width, perimeter);

            // If the size is not close to our expected size, no FID here, so return null
            var expectedMax = expectedFidSize * (1 + FID_DIAMETER_ERROR_PERCENTAGE);
            var expectedMin = expectedFidSize * (1 - FID_DIAMETER_ERROR_PERCENTAGE);
            // Both axes must fall inside the tolerance window; a blob 10 wide and 20 high is
            // rejected when the minimum is 13.4.
            if (freshCandidate.Size.Height > expectedMax || freshCandidate.Size.Width > expectedMax || freshCandidate.Size.Height < expectedMin || freshCandidate.Size.Width < expectedMin)
            {
                return null;
            }

            // We have a candidate! 
            this.ValidSizedBlobs.Add(freshCandidate);

            // If the perimeter was too large for the area, then this wasn't a fid.
            if (freshCandidate.Circularity > FID_CIRCULARITY_MAX)
            {
                return null;
            }

            // Successfully identified FID!
            return freshCandidate;
        }
    }
}
