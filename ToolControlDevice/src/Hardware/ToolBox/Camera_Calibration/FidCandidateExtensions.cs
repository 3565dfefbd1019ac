/*
 * Paints detected blobs into a packed ARGB image so that successive filtering stages can be shown
 * in different colours, with later groups drawn over earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public static class FidCandidateExtensions
    {
        public static void AddFidIndicators(this int[] imageData, Size resolution, List<Tuple<List<FidCandidate>, Color>> fidGroups)
        {
            for (int i = 0; i < fidGroups.Count(); ++i)
            {
                // Get the next candidates of the previous highest validation candidates
                var fidCandidates = fidGroups[i].Item1;
                // Candidates carried into the next group are skipped here, compared by reference
                // because FidCandidate defines no equality. Each blob is therefore coloured by the
                // last group it reached, and the final group paints all of its own.
                var nextFidCandidates = i + 1 < fidGroups.Count ? fidGroups[i + 1].Item1 : new List<FidCandidate>();

                var indicatorValue = fidGroups[i].Item2.ToArgb();

                var fidPixels = fidCandidates.Except(nextFidCandidates).SelectMany(f => f.Pixels);
                foreach (Point fidPixel in fidPixels)
                {
                    // Uses the same row-major layout the candidate used when splitting its
                    // indices.
                    var index = fidPixel.X + (fidPixel.Y * resolution.Width);
                    imageData[index] = indicatorValue;
                }
            }
        }
    }
}
