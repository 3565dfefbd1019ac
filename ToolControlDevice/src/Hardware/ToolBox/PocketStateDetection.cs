using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class PocketStateDetection
    {
        const int NUM_HUES   = 128;
        const int NUM_INTENSITIES = 256;
        const int NUM_SATURATIONS = 32;
        const int MIN_BACKING_HUE = 12;
        const int MAX_BACKING_HUE =  30;
        const int DEFAULT_BACKING_HUE = 20;
        const int DEFAULT_FOAM_HUE = 74;

        const int MAX_SCORE = 100;
        const int MIN_SCORE_DIFFERENCE = 5;
        const int MAX_PRESENT_SCORES = 3;
        public const int MIN_TAG_COUNT = 50;

        private StringBuilder mLogInfo;
        public string LogInfo { get { return mLogInfo.ToString(); } }

        /// <summary>Logs data in a buffer.</summary>
        /// <param name="text">string to log.</param>
        private void AppendLogInfo(string text)
        {
            mLogInfo.AppendLine(text);
        }

        /// <summary>Creates an instance of this class, initializing log StringBuilder size.</summary>
        public PocketStateDetection() : this(regionCount: 50, pocketCount: 25)
        {
        }

        /// <summary>Creates an instance of this class, initializing log StringBuilder size based upon
        /// the expected region and pocket count.  These counts are used to estimate how large the 
        /// StringBuilder needs to be.
        /// </summary>
        /// <param name="regionCount">number of tag regions expected to be checked</param>
        /// <param name="pocketCount">number of pockets expected to be checked</param>
        public PocketStateDetection(int regionCount, int pocketCount)
        {
            // This is only a capacity hint. The log grows past it and is never cleared, so one
            // instance gathers the log of every pocket it checks.
            int estimatedLogSize = regionCount * 700 + (pocketCount + 1) * 200;
            mLogInfo = new StringBuilder(estimatedLogSize);
        }

        public enum DetectedState { Present, Absent, Wrong, NoData };

        public class PocketDetectionData
        {
            public DetectedState State = DetectedState.NoData;
            /// <summary>A color tag, from size 1 to size n (30x30 to 255x255).</summary> 
            public int? ColorTag;   

            public string LogInfo()
            {
                // The tag is written in hex, and nothing is written when no tag was chosen.
                return string.Format("Toolstate = {0} {1}", State, ColorTag == null ? string.Empty : ColorTag.Value.ToString("X"));
            }
        }

        public class DetectionScore
        {
            public int Absent = 0;
            public int[] Present = new int[MAX_PRESENT_SCORES];
        }

        private class PocketScoreData
        {
            private const int MAX_SCORE = 100;
            private const int MIN_SCORE_DIFFERENCE = 5;

            public int TotalDetectedPixels;
            public int MinDisqualifyingRegionPixelCount;
            public int AbsentScore;
            public int PresentScore;
            public int BestPresentScoreIndex;
            public int MinAbsentScore;
            public int WeightedAbsentScore;
            public int[] MinPresentScores;
            public int[] WeightedPresentScores;
            public int[] ViewedRegions;
            public bool[] DisqualifiedPresentScores;
            public int Tolerance;
            public bool FatalError;


            public PocketScoreData(PocketSignature pocket, int numCameras)
            {
                FatalError = false;

                TotalDetectedPixels = 0;
                AbsentScore = 0;
                PresentScore = 0;
                BestPresentScoreIndex = 0;

                int numPresent = pocket.GetNumStoredPresentSignatures();

                // Calculate average region size and pixel count threshold for an invalidating score
                MinDisqualifyingRegionPixelCount = (int)Math.Round(0.25 * (pocket.Regions.Sum(r => r.NumPixels) / pocket.Regions.Count));

                //determine disqualifying scores
                MinAbsentScore = 100;
                MinPresentScores = new int[numPresent];
                for (int presentIndex = 0; presentIndex < MinPresentScores.Length; presentIndex++)
                    MinPresentScores[presentIndex] = 100;

                WeightedAbsentScore = 0;
                WeightedPresentScores = new int[numPresent];
                DisqualifiedPresentScores = new bool[numPresent];
                ViewedRegions = new int[numCameras];    // TotalViews may be an array of entries, one per camera

                // Adjust the detection pocketState.Tolerance to work with the modern range of 1-17 instead of
                // the legacy range of 25-59.
                Tolerance = ConvertModernToleranceToLegacyTolerance(pocket.Cache.Tolerance);
            }

            private int ConvertModernToleranceToLegacyTolerance(int modernTolerance)
            {
                return modernTolerance * 2 + 25;
            }

            // Different method for calculating the score, this will return 3 (fractional) scores:
            // absent, present 1, present 2 and present 3.
            // The scores will depend on the pocket type of how many present tags are used:
            //    1 tag (A)              present scores are irrelevant
            //    2 tags (A-B, A-C)      present 1 is present with B or C         
            //    3 tags (A-B-C)         present 1 is present with both B and C, present 2 with just C and 
            //                           present 3 with just B.
            public DetectedState CalculateScoresAndDetectedState()
            {
                if (FatalError)
                    return DetectedState.Wrong;
                else if (TotalDetectedPixels == 0)
                    return DetectedState.NoData;
                else
                {
                    const int MAX_SCORE = 100;
                    const int MIN_SCORE_DIFFERENCE = 5;

                    // With a legacy tolerance of 35, any region scoring 30 or less disqualifies
                    // the whole absent score, so one badly mismatched large region cannot be
                    // averaged away.
                    if (MinAbsentScore > MAX_SCORE - (Tolerance * 2))
                        // score must be positive to be valid (valid = not disqualified)
                        AbsentScore = (int)Math.Round((double)WeightedAbsentScore / TotalDetectedPixels);
                    else
                        AbsentScore = 0;

                    int bestPresentScore = 0;
                    for (int i = 0; i < WeightedPresentScores.Length; i++)
                    {
                        if (MinPresentScores[i] > MAX_SCORE - (Tolerance * 2))
                        {
                            if (WeightedPresentScores[i] > bestPresentScore)
                            {
                                bestPresentScore = WeightedPresentScores[i];
                                this.BestPresentScoreIndex = i;
                            }
                        }
                        else
                            this.DisqualifiedPresentScores[i] = true;
                    }
                    //based on the limits, determine whether the signature matches any valid signature
                    PresentScore = (int)Math.Round((double)bestPresentScore / this.TotalDetectedPixels);

                    return ScoresToDetectedState();
                }
            }

            private DetectedState ScoresToDetectedState()
            {
                // Present needs a present score more than 5 above absent and within the tolerance
                // of 100. Absent needs a margin of at least 5, and anything else is Wrong. With a
                // tolerance of 35, Present needs a score of at least 66.
                if ((PresentScore > AbsentScore + MIN_SCORE_DIFFERENCE) && (MAX_SCORE - PresentScore < Tolerance))
                    return DetectedState.Present;
                else if ((AbsentScore >= PresentScore + MIN_SCORE_DIFFERENCE) && (MAX_SCORE - AbsentScore < Tolerance))
                    return DetectedState.Absent;
                else
                    return DetectedState.Wrong;
            }
        }

        /// <summary>Uses score and rules to determine whether a pocket is in present, wrong, or absent state.</summary>
        /// <param name="savedPocketSignature">specific saved pocket signature to use for comparison against reported signatures</param>
        /// <param name="detectionData">detected signature data</param>
        /// <param name="numCameras">number of cameras</param>
        public PocketDetectionData FindPocketDetectedState(
            PocketSignature savedPocketSignature, 
            ToolDetectionSummaryData detectionData, 
            int numCameras, 
            bool enableZoomIdTags)
        {
            PocketDetectionData returnValues = new PocketDetectionData();

            AppendLogInfo(string.Format("\nPocket: {0}/{1}\n", savedPocketSignature.Cache.PocketID, savedPocketSignature.Cache.PartNumber));
            AppendLogInfo(string.Format("Tolerance: {0}", savedPocketSignature.Cache.Tolerance));


            PocketScoreData pocketScore = new PocketScoreData(savedPocketSignature, numCameras);

            List<TagCandidate> regionTags = new List<TagCandidate>();
            foreach (RegionSignature savedRegion in savedPocketSignature.Regions)
            {
                AppendLogInfo(string.Format("Region {0}; nPixels = {1}; camera = {2}", savedRegion.CameraRegionID, savedRegion.NumPixels, savedRegion.CameraNumber));

                SignatureData reportedRegionScore = detectionData.Signatures?.FirstOrDefault(sig => sig.CameraRegionID == savedRegion.CameraRegionID);
                var regionTagData = detectionData.TagData?.FirstOrDefault(td => td.CameraRegionId == savedRegion.CameraRegionID);
                if (regionTagData != null)
                {
                    string tagInfo = regionTagData.LogInfoHex();
                    if (!string.IsNullOrEmpty(tagInfo))
                        AppendLogInfo("Tags " + tagInfo);

                    // Counts are merged by code across all regions, so one tag split over several
                    // regions is judged on its total.
                    foreach (var reportedTag in regionTagData.TagCandidates.Where(tagData => tagData.Count > 0))
                    {
                        TagCandidate matchingTag = regionTags.FirstOrDefault(tc => tc.Code == reportedTag.Code);
                        if (matchingTag != null)
                            matchingTag.Count += reportedTag.Count;
                        else
                            regionTags.Add(reportedTag);
                    }
                }

                // A failure in one region marks the whole pocket Wrong but lets the remaining
                // regions still log and gather tags.
                try
                {
                    AddRegionScoreToPocketScoreData(pocketScore, savedRegion, reportedRegionScore);
                }
                catch (Exception ex)
                {
                    Common.Log.Write(ex);
                    pocketScore.FatalError = true;
                }
            }

            // Grab info on any color codes that are detected.  It's ok for some regions to have tag data and
            // others not to have it.  It's also ok for a big tag to be detected in one region and a small
            // section of the same tag in another region.  
            if (regionTags.Count > 0)
            {
                if (enableZoomIdTags)
                {
                    List<TagCandidate> sortedTags = regionTags.OrderByDescending(tc => tc.Count).ToList();

                    // To report a tag, we need:
                    // 1) A certain number of pixels
                    // 2) Greater than twice the pixels of any other detected tag
                    //
                    // See OpConfluence#42929  Tool position content failing pocket detection
                    if (sortedTags[0].Count > MIN_TAG_COUNT)
                        if ((sortedTags.Count == 1) || (sortedTags[0].Count > sortedTags[1].Count * 2))
                            returnValues.ColorTag = sortedTags[0].Code;
                }
                else
                {
                    AppendLogInfo("WARNING : ZoomID not enabled, tag data not attached");
                }
            }

            DetectedState detectedState = pocketScore.CalculateScoresAndDetectedState();
            LogPocketScoreSummary(pocketScore);

            // Disregard an unexpected Wrong result if the pocket has only one View and only one
            // camera was used to detect the tool.
            // OpConfluence#40774
            if (detectedState == DetectedState.Wrong && !pocketScore.FatalError)
            {
                bool allowWrongResult = true;

                // A Wrong result is turned into NoData when no camera saw more than one region and
                // some camera slot holds several stored regions. Stored regions use one-based camera
                // numbers, the same numbering that sets the ViewedRegions index.
                if (!pocketScore.ViewedRegions.Any(r => r > 1))
                {
                    for (int cam = 0; cam < pocketScore.ViewedRegions.Length; cam++)
                    {
                        int regionsInCam = savedPocketSignature.Regions.Count(r => r.CameraNumber == cam + 1);
                        if (regionsInCam > 1)
                            allowWrongResult = false;
                    }
                }

                if (!allowWrongResult)
                {
                    detectedState = DetectedState.NoData;
                }
            }
            returnValues.State = detectedState;

            AppendLogInfo(returnValues.LogInfo());

            return returnValues;
        }

        private void LogPocketScoreSummary(PocketScoreData pocketScore)
        {
            if (pocketScore.TotalDetectedPixels == 0)
            {
                AppendLogInfo("No detected pixels");
            }
            else
            {
                AppendLogInfo(string.Format("Detected pixels = {0}", pocketScore.TotalDetectedPixels));
                for (int presentIndex = 0; presentIndex < pocketScore.DisqualifiedPresentScores.Length; presentIndex++)
                {
                    if (pocketScore.DisqualifiedPresentScores[presentIndex])
                        AppendLogInfo(string.Format("Present {0} disqualified", presentIndex));
                }

                AppendLogInfo(string.Format("Absent {0} Max present/index = {1}/{2}",
                    pocketScore.AbsentScore,
                    pocketScore.PresentScore,
                    pocketScore.BestPresentScoreIndex));
            }
        }

        private void AddRegionScoreToPocketScoreData(
            PocketScoreData pocketScore,
            RegionSignature savedRegionSignature,
            SignatureData reportedRegionScore)
        {
            if (reportedRegionScore == null)
            {
                AppendLogInfo("No data");
            }
            else if (reportedRegionScore.Partial)
            {
                // Camera didn't see all of the region.
                AppendLogInfo("Partial ROI");
            }
            else
            {
                int numSignatures = savedRegionSignature.StoredPresentSignatureCount();

                // Keep track of how many times this camera has seen this pocket.
                pocketScore.ViewedRegions[savedRegionSignature.CameraNumber - 1]++;

                var regionScore = CalculateRegionScore(savedRegionSignature, reportedRegionScore, MIN_BACKING_HUE, MAX_BACKING_HUE);

                // Keep track of the worst region score, except for regions that are below the count threshold
                if (savedRegionSignature.NumPixels > pocketScore.MinDisqualifyingRegionPixelCount)
                {
                    pocketScore.MinAbsentScore = Math.Min(pocketScore.MinAbsentScore, regionScore.Absent);
                    // The count is per region. A region with fewer present signatures than the
                    // pocket leaves the higher indexes at their starting value of 100.
                    for (int presentIndex = 0; presentIndex < numSignatures; presentIndex++)
                    {
                        pocketScore.MinPresentScores[presentIndex] = Math.Min(pocketScore.MinPresentScores[presentIndex], regionScore.Present[presentIndex]);
                    }
                }

                pocketScore.TotalDetectedPixels += savedRegionSignature.NumPixels;
                pocketScore.WeightedAbsentScore += regionScore.Absent * savedRegionSignature.NumPixels;
                for (int presentIndex = 0; presentIndex < numSignatures; presentIndex++)
                {
                    pocketScore.WeightedPresentScores[presentIndex] += regionScore.Present[presentIndex] * savedRegionSignature.NumPixels;
                }
            }
        }

        private DetectionScore CalculateRegionScore(
            RegionSignature savedRegionSig, SignatureData reportedSig, int minBackingHue = MIN_BACKING_HUE, int maxBackingHue = MAX_BACKING_HUE)
        {
            DetectionScore returnValue = new DetectionScore();

            // An all-zero report returns scores of 0. The region is still counted in the pixel
            // totals by the caller, which pulls the averages down.
            if (!reportedSig.Colors.Any(c => c.Percent != 0))
            {
                AppendLogInfo("No region data");
                return returnValue;
            }

            // Stored signature 0 is the absent reference and entries from 1 on are present
            // references; LogSignatures relies on the same order. The backing hue is the highest
            // stored absent hue between 12 and 30, or 20 if there is none.
            var storedAbsentColors = savedRegionSig.StoredSignatures[0].Colors;
            int backingHue = storedAbsentColors
                .Where(c => minBackingHue <= c.Hue && c.Hue <= maxBackingHue)
                .Select(c => c.Hue)
                .DefaultIfEmpty(DEFAULT_BACKING_HUE)
                .Max();

            returnValue.Absent = CalculateSignatureMatchScore(storedAbsentColors, reportedSig.Colors, backingHue);

            int present = 0;
            // DetectionScore holds only MAX_PRESENT_SCORES entries, so a fourth present signature
            // would index past the array.
            for (int savedPresentIndex = 1; savedPresentIndex < savedRegionSig.StoredSignatures.Count; savedPresentIndex++)
            {
                returnValue.Present[present++] = CalculateSignatureMatchScore(
                    savedRegionSig.StoredSignatures[savedPresentIndex].Colors, reportedSig.Colors, backingHue);
            }

            AppendLogInfo(LogSignatures(savedRegionSig, reportedSig, returnValue));

            return returnValue;
        }

        private class ColorMatches
        {
            public int IndexA;
            public int IndexB;
            public double MaxMatchFactor;

            public ColorMatches(int indexA, int indexB, double matchFactor)
            {
                IndexA = indexA;
                IndexB = indexB;
                MaxMatchFactor = matchFactor;
            }
        }

        /// <summary>Calculates how closely 2 color sets match based on percentages.</summary>
        /// <param name="sigA">first set of color data</param>
        /// <param name="sigB">second set of color data</param>
        /// <param name="backingHue">the hue for the color designating a blank area</param>
        /// <returns>a 0-100 score (100 = same set, 0 = different set )</returns>
        /// <example>
        /// sigA: 10%, red; 40%, green; 100%, blue
        /// sigB: 20%, red; 40%, blue
        /// 
        /// normalized sigA: 10/150=6.7%, red; 40/150=26.7%, green; 100/150=66.7%, blue
        /// normalized sigB: 20/60=33.3%, red; 40/60=66.7%, blue
        /// 
        /// matches from #2 exactly: 60/60=1.0 blue
        /// #3 charges #1: 10% * (dif between red)
        /// 
        /// </example>
        public static int CalculateSignatureMatchScore(List<ColorData> sigA, List<ColorData> sigB, int backingHue)
        {
            // Only colours with a positive share take part. An empty list has a sum of 0 and
            // contributes nothing to the remainder.
            var percentArrayA = sigA.Where(c => c.Percent > 0).ToList();
            var percentArrayB = sigB.Where(c => c.Percent > 0).ToList();

            var sumA = percentArrayA.Sum(c => c.Percent);
            var sumB = percentArrayB.Sum(c => c.Percent);

            var normalizedArrayA = sumA > 0 ? percentArrayA.Select(c => (double)c.Percent / sumA).ToList() : percentArrayA.Select(c => 0.0).ToList();
            var normalizedArrayB = sumB > 0 ? percentArrayB.Select(c => (double)c.Percent / sumB).ToList() : percentArrayB.Select(c => 0.0).ToList();

            var colorMatches = new List<ColorMatches>();

            for (int aIndex = 0; aIndex < percentArrayA.Count; aIndex++)
            {
                var colorA = percentArrayA[aIndex];
                for (int bIndex = 0; bIndex < percentArrayB.Count; bIndex++)
                {
                    var colorB = percentArrayB[bIndex];

                    int hueDif = Math.Abs(colorA.Hue - colorB.Hue);
                    // Hue wraps around at NUM_HUES, so 2 and 126 are 4 apart, not 124.
                    if (hueDif > NUM_HUES / 2)
                    {
                        hueDif = NUM_HUES - hueDif;
                    }
                    // Hue difference 16 gives 256 * 0.003125 = 0.8, a match weight of 0.2; at
                    // about 18 or more the factor reaches 1 and the pair is dropped.
                    double hueMatchFactor = hueDif * hueDif * 0.003125;

                    // Saturation is scaled by 8 and capped by the headroom left above the
                    // intensity, so a dark or bright colour counts as less saturated; the larger
                    // of the two values is used for the pair.
                    int saturationDif = Math.Max((Math.Min((colorA.Saturation * 8), NUM_INTENSITIES - colorA.Intensity)), 
                        (Math.Min((colorB.Saturation * 8), NUM_INTENSITIES - colorB.Intensity)));
                    // A saturation value of 72 gives 5184 * 0.0001953125, about 1.01, so pairs
                    // whose saturation value exceeds about 71 can only match on hue.
                    double saturationMatchFactor = saturationDif * saturationDif * 0.0001953125;

                    // The smaller factor wins, so a pair counts as similar if either its hue or
                    // its saturation agrees.
                    double matchFactor = Math.Min(hueMatchFactor, saturationMatchFactor);

                    if (matchFactor < 1)
                    {
                        colorMatches.Add(new ColorMatches(aIndex, bIndex, 1 - matchFactor));
                    }
                }
            }

            // This is a greedy selection sort: each pass moves the strongest remaining match to
            // the front, with ties going to the pair holding the larger shared share, and then
            // takes that share from both sides. Later pairs see the reduced shares, so the pass
            // order changes the result.
            for (int matchIndex = 0; matchIndex < colorMatches.Count; matchIndex++)
            {
                var maxMatch = colorMatches[matchIndex].MaxMatchFactor;
                var maxMinPercent = Math.Min(normalizedArrayA[colorMatches[matchIndex].IndexA], normalizedArrayB[colorMatches[matchIndex].IndexB]);
                int maxIndex = matchIndex;

                for (int searchMatchIndex = matchIndex; searchMatchIndex < colorMatches.Count; searchMatchIndex++)
                {
                    if ((colorMatches[searchMatchIndex].MaxMatchFactor > maxMatch) ||
                        ((colorMatches[searchMatchIndex].MaxMatchFactor == maxMatch) && (Math.Min(normalizedArrayA[colorMatches[searchMatchIndex].IndexA], normalizedArrayB[colorMatches[searchMatchIndex].IndexB]) > maxMinPercent)))
                    {
                        maxMatch = colorMatches[searchMatchIndex].MaxMatchFactor;
                        maxMinPercent = Math.Min(normalizedArrayA[colorMatches[searchMatchIndex].IndexA], normalizedArrayB[colorMatches[searchMatchIndex].IndexB]);
                        maxIndex = searchMatchIndex;
                    }
                }

                //swap the best with the current index in the list
                var tempMatch = colorMatches[matchIndex];
                colorMatches[matchIndex] = colorMatches[maxIndex];
                colorMatches[maxIndex] = tempMatch;

                //adjust the percents for both colors a and b
                double matchPercent = Math.Min(normalizedArrayA[colorMatches[matchIndex].IndexA], normalizedArrayB[colorMatches[matchIndex].IndexB]) * colorMatches[matchIndex].MaxMatchFactor;
                normalizedArrayA[colorMatches[matchIndex].IndexA] -= matchPercent;
                normalizedArrayB[colorMatches[matchIndex].IndexB] -= matchPercent;
            }


            // increase the remaining percentages based on how similar they are to the blank color
            for (int aIndex = 0; aIndex < percentArrayA.Count; aIndex++)
            {
                var colorA = percentArrayA[aIndex];
                int aDif = Math.Abs(colorA.Hue - backingHue);
                if (aDif > NUM_HUES / 2)
                {
                    aDif = NUM_HUES - aDif;
                }

                // Unmatched colour near the backing hue counts up to double against the score. The
                // weight is 1 at the backing hue, 0.8 at a distance of 4, and 0 at about 9 or
                // more.
                double aBlankSim = Math.Max(0, (1 - aDif * aDif * 0.0125));
                normalizedArrayA[aIndex] += aBlankSim * normalizedArrayA[aIndex];
            }

            // increase the remaining percentages based on how similar they are to the blank color
            for (int bIndex = 0; bIndex < percentArrayB.Count; bIndex++)
            {
                var colorB = percentArrayB[bIndex];
                int bDif = Math.Abs(colorB.Hue - backingHue);
                if (bDif > NUM_HUES / 2)
                {
                    bDif = NUM_HUES - bDif;
                }

                double bBlankSim = Math.Max(0, (1 - bDif * bDif * 0.0125));
                normalizedArrayB[bIndex] += bBlankSim * normalizedArrayB[bIndex];
            }

            // the match percent is equal to the remaining percents on each
            var totalRemainingA = normalizedArrayA.Sum(c => c);
            var totalRemainingB = normalizedArrayB.Sum(c => c);

            // The side with more unmatched share sets the score. Identical sets leave 0 and score
            // 100. If either side keeps a total of 1 or more, the score is 0. Truncation gives
            // values from 0 to 100.
            var dif = Math.Max(0, 1 - Math.Max(totalRemainingA, totalRemainingB));
            int returnValue = (int)(dif * 100);

            return returnValue;
        }

        /// <summary>Listed saved and reported sig colors to strings for log files.</summary>
        /// <param name="savedRegionSignature">saved signature colors for this region</param>
        /// <param name="reportedSignature">reported signature colors for this region</param>
        /// <returns>strings of saved and reported sig colors for this region</returns>
        private string LogSignatures(RegionSignature savedRegionSignature, SignatureData reportedSignature, DetectionScore score)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Cur sig(P,H,S,I):");
            builder.Append(string.Join("; ", reportedSignature.Colors.Select(c => string.Format("{0},{1},{2},{3}", c.Percent, c.Hue, c.Saturation, c.Intensity))));

            for (int i = 0; i < savedRegionSignature.StoredSignatures.Count; i++)
            {
                if (i == 0)
                    builder.Append($"\nAbsent = {score.Absent}; Sig:");
                else
                    builder.Append($"\nPresent = {score.Present[i - 1]}; Sig:");
                builder.Append(string.Join("; ", savedRegionSignature.StoredSignatures[i].Colors.Select(c => string.Format("{0},{1},{2},{3}", c.Percent, c.Hue, c.Saturation, c.Intensity))));
            }
            return builder.ToString();
        }
    }
}
