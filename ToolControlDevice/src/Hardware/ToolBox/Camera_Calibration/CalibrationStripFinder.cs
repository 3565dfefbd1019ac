/*
 * Locates a calibration strip in one camera image and checks whether it can be placed within the
 * known strip pattern. The constructor runs a fixed pipeline. First it drops fid candidates that
 * lack column or row neighbours. Next it groups the rest into columns of 4 or 5 fids and encodes
 * each column as a bitmask. Then it keeps the longest run of adjacent columns whose codes appear
 * in CalibrationConstants.CalStrip.Pattern. Finally it matches that run to offsets in the pattern
 * and sets IsValid. The intermediate lists stay in fields so ImageData can draw each stage in its
 * own colour and LogInfo can report their counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.Commands;
using System.Drawing;
using System.Text;
using Common;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Every result is computed once in the constructor, and FidSpacing and ImageData are computed
    /// on first read, so an instance describes exactly one CalibrationImage.
    /// </summary>
    public class CalibrationStripFinder : IFinder
    {
        /// <summary>
        /// A row must hold at least a third of the fids that fit across the image. For example, a
        /// width of 1200 px at a spacing of 20 px fits 60 fids, so at least 20 are required.
        /// </summary>
        private const double FIDS_PER_ROW_MINIMUM_PERCENT_OF_WIDTH = 1.0/3.0;
        /// <summary>
        /// Pixel margin within which the strip segment must reach the left or right image edge,
        /// unless its pattern offset shows it already starts or ends the pattern.
        /// </summary>
        private const int PIXELS_FROM_EDGE_MAXIMUM = 100;

        /// <summary>
        /// Kept after construction only so CreateImageData and LogInfo can show how many candidates
        /// survived each filtering stage.
        /// </summary>
        private List<FidCandidate> mNonIsolatedFids;
        private List<List<FidCandidate>> mColumnCandidates;
        /// <summary>
        /// Null until FidSpacing is first read, after which the measured value is reused.
        /// </summary>
        private double? mFidSpacing;
        private int[] mImageData;
        private string mIsValidResult;

        /*  Public Properties  */

        public CalibrationImage CalImage { get; }
        public int CameraId
        {
            get { return CalImage.CameraId; }
        }
        public List<CalStripColumn> CalibrationStripSegment { get; private set; }
        public FidSearcher FidSearcher { get; private set; }
        public List<int> PatternIndexCandidates { get; }
        public double FidSpacing {
            get
            {
                if (!mFidSpacing.HasValue)
                {
                    mFidSpacing = FindFidSpacing();
                }
                return mFidSpacing.Value;
            }
        }

        /*  Private Methods  */

        /// <summary>
        /// Finds the average spacing of fids on the calibration strip using columns that have all fids
        /// </summary>
        /// <returns>The average spacing of fids on the calibration strip in pixels</returns>
        private double FindFidSpacing()
        {
            // Searching for columns that have all fids
            List<Tuple<CalStripColumn, int>> fullColumns = CalibrationStripSegment
                .Select((strip, idx) => new Tuple<CalStripColumn, int>(strip, idx))
                .Where(x => x.Item1.Value == 31)
                .ToList();

            // A column value of 31 comes only from bits 0 through 4 all being set, meaning five
            // fids one spacing apart. The outermost such columns give the longest baseline.
            Tuple<CalStripColumn, int> firstFullColumn = fullColumns.First();
            Tuple<CalStripColumn, int> lastFullColumn = fullColumns.Last();

            // Both columns hold fids sorted by Y, so index idx pairs the same row in each column,
            // and the per-row distances are averaged.
            double totalDistance = lastFullColumn.Item1.Fids
                .Select((f, idx) => firstFullColumn.Item1.Fids[idx].Distance(f))
                .Average();
            // Dividing by the gap in column indices gives spacing per column. For example, full
            // columns at indices 2 and 12 that are 200 px apart give 20 px.
            return totalDistance / (lastFullColumn.Item2 - firstFullColumn.Item2);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the joined pattern string is
        /// ready when the constructor's segment search calls IsInPattern.
        /// </summary>
        private string mFullPattern = string.Join<int>("-", CalibrationConstants.CalStrip.Pattern);

        /*  Constructor  */

        public CalibrationStripFinder(CalibrationImage calImage, double expectedFidSpacing)
        {
            // CalImage must be set before the later steps, which read its resolution.
            CalImage = calImage;
            FidSearcher = new FidSearcher(calImage, expectedFidSpacing);
            // The order matters: the pattern candidates need the segment, and IsStripSegmentValid
            // needs both.
            CalibrationStripSegment = FindCalibrationStripSegment(expectedFidSpacing);
            PatternIndexCandidates = FindPatternIndexCandidates(CalibrationStripSegment);
            IsValid = IsStripSegmentValid();
        }

        /// <summary>
        /// Finds the longest continuous strip given fid information
        /// </summary>
        /// <param name="expectedFidSpacing">Spacing between fids</param>
        /// <returns>The column representation of the longest continuous strip</returns>
        private List<CalStripColumn> FindCalibrationStripSegment(double expectedFidSpacing)
        {
            // Remove isolate fids
            mNonIsolatedFids = RemoveIsolatedFids(FidSearcher.FidCandidates, expectedFidSpacing);

            // Group fids into columns, discarding columns that do not have 4 or 5 fids
            mColumnCandidates = FindColumnCandidates(mNonIsolatedFids, expectedFidSpacing);

            // Find the segment of the strip that contains the most fids
            List<CalStripColumn> calStripSegment = FindLongestContinuousStripSegment(mColumnCandidates, expectedFidSpacing);

            return calStripSegment;
        }

        /// <summary>
        /// Keeps a fid only if it has column neighbours and row neighbours, which removes scattered
        /// detections before column grouping.
        /// </summary>
        private List<FidCandidate> RemoveIsolatedFids(List<FidCandidate> fidCandidates, double expectedFidSpacing)
        {
            List<FidCandidate> nonIsolatedFidCandidates = new List<FidCandidate>();

            int minFidsPerRow = (int)((CalImage.Resolution.Width / expectedFidSpacing) * FIDS_PER_ROW_MINIMUM_PERCENT_OF_WIDTH);

            foreach (FidCandidate fid in fidCandidates)
            {
                // A fid always counts itself, because its own coordinates satisfy these strict
                // bounds. Three other fids are therefore needed within half a spacing in X and
                // five spacings in Y.
                int numFidsInColumn = fidCandidates.Count(
                    f => (f.Center.X < fid.Center.X + expectedFidSpacing / 2 &&
                         f.Center.X > fid.Center.X - expectedFidSpacing / 2) &&
                         (f.Center.Y < fid.Center.Y + expectedFidSpacing * 5 &&
                         f.Center.Y > fid.Center.Y - expectedFidSpacing * 5)
                );
                if (numFidsInColumn < 4)
                {
                    continue;
                }
                // The row band is half a spacing above and below, with no X limit, so it counts
                // fids across the whole image width.
                int numFidsInRow = fidCandidates.Count(
                    f => (f.Center.Y < fid.Center.Y + expectedFidSpacing / 2 &&
                         f.Center.Y > fid.Center.Y - expectedFidSpacing / 2)
                );
                if (numFidsInRow < minFidsPerRow)
                {
                    continue;
                }
                nonIsolatedFidCandidates.Add(fid);
            }

            return nonIsolatedFidCandidates;
        }

        /// <summary>
        /// Groups fids into columns, keeping only the columns that have 4 or 5 fids
        /// </summary>
        /// <param name="fidCandidates">Fid candidates from camera image</param>
        /// <param name="expectedFidSpacing">The spacing between fids</param>
        private List<List<FidCandidate>> FindColumnCandidates(List<FidCandidate> fidCandidates, double expectedFidSpacing)
        {
            List<List<FidCandidate>> columnCandidates = new List<List<FidCandidate>>();

            // The fids are sorted by X so they can be organized into their columns
            Queue<FidCandidate> orderedFidQueue = new Queue<FidCandidate>(
                fidCandidates.OrderBy(f => f.Center.X)
            );

            // The fids are taken from the queue in X order. Each column is anchored on its first
            // fid, not the most recent one, so a column never spans more than half a spacing in X.
            while (orderedFidQueue.Count > 0)
            {
                // 1. Collect fids in column
                FidCandidate fid = orderedFidQueue.Dequeue();
                List<FidCandidate> fidsInColumn = new List<FidCandidate>()
                {
                    fid
                };
                while (orderedFidQueue.Count > 0)
                {
                    FidCandidate nextFid = orderedFidQueue.Peek();
                    if (nextFid.Center.X < (fid.Center.X + expectedFidSpacing / 2))
                    {
                        fidsInColumn.Add(orderedFidQueue.Dequeue());
                        continue;
                    }
                    break;
                }

                // 2. Skip columns that do not have 4 or 5 fids
                if (fidsInColumn.Count > 5 || fidsInColumn.Count < 4)
                {
                    // Oversized or undersized groups are dropped entirely, and their fids have
                    // already been dequeued, so they never join a neighbouring column.
                    continue;
                }

                // Sorting by Y lets CalStripColumn users and FindFidSpacing treat Fids.First() as
                // the top fid and pair fids by row index.
                columnCandidates.Add(fidsInColumn.OrderBy(f => f.Center.Y).ToList());
            }
            return columnCandidates;
        }

        /// <summary>
        /// Walks the columns left to right, keeping a current run that starts at currentHead and
        /// the best run found so far. A run ends when the X gap between columns exceeds 1.5
        /// spacings or when its joined codes stop matching the pattern. Only runs of at least two
        /// columns can be returned.
        /// </summary>
        private List<CalStripColumn> FindLongestContinuousStripSegment(List<List<FidCandidate>> columnCandidates,
                                                                      double expectedFidSpacing)
        {
            List<CalStripColumn> segment = new List<CalStripColumn>();
            if (columnCandidates.Count < 2)
            {
                return segment;
            }

            int currentHead = 0;

            // The first column is encoded against its right neighbour only, because it has no left
            // neighbour.
            List<CalStripColumn> currentSegment = new List<CalStripColumn>()
            {
                new CalStripColumn(columnCandidates[0], columnCandidates[1], expectedFidSpacing)
            };

            for (int tx = 1; tx < columnCandidates.Count; tx++)
            {
                // Each later column is encoded against the columns on both sides, so its bit
                // offsets are measured from the lowest fid in that neighbourhood.
                List<FidCandidate> fcNeighbors = columnCandidates[tx - 1].ToList();
                if (tx + 1 < columnCandidates.Count())
                {
                    fcNeighbors.AddRange(columnCandidates[tx + 1]);
                }

                currentSegment.Add(new CalStripColumn(columnCandidates[tx], fcNeighbors, expectedFidSpacing));

                if (columnCandidates[tx].First().Center.X - columnCandidates[tx - 1].First().Center.X > expectedFidSpacing * 1.5)
                {
                    // Current column is not the continuation of the strip segment
                    if ((tx - 1 - currentHead) > segment.Count())
                    {
                        // The newly added column lies past the gap, so it is excluded from the
                        // saved run.
                        segment = currentSegment.Take(currentSegment.Count - 1).ToList();
                    }
                    currentHead = tx;
                    // After a gap, the new run starts with just the column that was added beyond
                    // the gap.
                    currentSegment = new List<CalStripColumn>() { currentSegment.Last() };
                }
                else if (!IsInPattern(currentSegment))
                {
                    if ((tx - 1 - currentHead) > segment.Count())
                    {
                        segment = currentSegment.Take(currentSegment.Count - 1).ToList();
                    }
                    // Columns are dropped from the front until the remaining codes match the
                    // pattern again. At least one column is always kept, and currentHead advances
                    // by one for each dropped column.
                    for (int tx2 = currentSegment.Count - 1; tx2 > 0; --tx2)
                    {
                        ++currentHead;
                        currentSegment.RemoveAt(0);
                        if (IsInPattern(currentSegment))
                        {
                            break;
                        }
                    }
                }
                else if (tx == columnCandidates.Count - 1)
                {
                    // Only the last column can close a run that never hit a gap or mismatch, so
                    // the whole current run is compared here, including its final column.
                    if ((tx - currentHead) > segment.Count())
                    {
                        segment = currentSegment.ToList();
                    }
                }
            }

            return segment;
        }

        /// <summary>
        /// Matching is a substring test on the hyphen-joined codes. For example, codes 3 and 5
        /// become "3-5" and are searched for inside mFullPattern.
        /// </summary>
        private bool IsInPattern(List<CalStripColumn> segment)
        {
            return mFullPattern.Contains(string.Join("-", segment.Select(c => c.Value)));
        }

        /// <summary>
        /// Returns every offset at which the segment's first column could line up with the pattern
        /// so that each non-31 column matches. Columns of 31 are skipped when matching.
        /// </summary>
        private List<int> FindPatternIndexCandidates(List<CalStripColumn> segment)
        {
            if (segment.Count == 0)
            {
                return new List<int>();
            }

            List<int> strip = Enumerable.Range(0, segment.Count).Where(idx => segment[idx].Value != 31).ToList();
            List<int> pattern = Enumerable.Range(0, CalibrationConstants.CalStrip.Pattern.Length).Where(idx => CalibrationConstants.CalStrip.Pattern[idx] != 31).ToList();
            // The starting candidates are every offset that fits the whole segment inside the
            // pattern.
            List<int> indexCandidatess = Enumerable.Range(0, CalibrationConstants.CalStrip.Pattern.Length - segment.Count + 1).ToList();

            foreach (int sIdx in strip)
            {
                // Find all the possible indexes based on fid/column alignment
                List<int> possibleIndexes = pattern.Where(
                        pIdx => (segment[sIdx].Value == CalibrationConstants.CalStrip.Pattern[pIdx])
                    ).Select(
                        pIdx => pIdx - sIdx
                    ).ToList();
                // Each column narrows the candidates to offsets where the pattern holds the same
                // code. For example, if column 1 has a code that the pattern holds only at index
                // 7, only offset 6 survives. If every column is 31, the full range remains.
                indexCandidatess = indexCandidatess.Intersect(possibleIndexes).ToList();
            }

            return indexCandidatess;
        }

        public bool IsValid { get; }
        /// <summary>
        /// Sets mIsValidResult to the first failed check, and LogInfo reports it.
        /// </summary>
        private bool IsStripSegmentValid()
        {
            // Check the number of indexCandidatess
            if (PatternIndexCandidates is null || PatternIndexCandidates.Count == 0 || PatternIndexCandidates.Count > 2)
            {
                mIsValidResult = $"Invalid number of index candidates: {PatternIndexCandidates.Count}";
                return false;
            }

            // Check distance from edges
            if (CalibrationStripSegment.First().Fids.First().Center.X > PIXELS_FROM_EDGE_MAXIMUM && !PatternIndexCandidates.Contains(0))
            {
                // This fails when the segment's top-left fid is more than the margin from the left
                // edge and the segment is not at pattern offset 0.
                mIsValidResult = $"Left margin violation: {CalibrationStripSegment.First().Fids.First().Center.X}";
                return false;
            }
            // This mirrors the left check: the segment must reach within the margin of the right
            // edge unless its offset places its last column at the end of the pattern.
            if (CalibrationStripSegment.Last().Fids.First().Center.X < CalImage.Resolution.Width - PIXELS_FROM_EDGE_MAXIMUM 
                && !PatternIndexCandidates.Contains(CalibrationConstants.CalStrip.Pattern.Length - CalibrationStripSegment.Count))
            {
                mIsValidResult = $"Right margin violation: {CalibrationStripSegment.Last().Fids.First().Center.X}";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The debayered, annotated image is built only on first read, because debayering is needed
        /// only for display.
        /// </summary>
        public int[] ImageData
        {
            get
            {
                if (mImageData is null)
                {
                    CreateImageData();
                }
                return mImageData;
            }
            private set { mImageData = value; }
        }
        public Size Resolution { get { return CalImage.Resolution; } }

        /// <summary>
        /// Draws fids in four colours, one per stage: red for raw candidates, orange for candidates
        /// kept after isolation removal, yellow for those grouped into columns, and spring green
        /// for those in the final segment.
        /// </summary>
        private void CreateImageData()
        {
            // Debayer image for colorful post processing
            CalibrationImageDebayered debayered = new CalibrationImageDebayered(CalImage);
            ImageData = debayered.ImageData;

            // Add indicators to the image data to display if the calibration strip is locatable
            FidCandidateExtensions.AddFidIndicators(
                ImageData, 
                CalImage.Resolution,
                new List<Tuple<List<FidCandidate>, Color>>() {
                    new Tuple<List<FidCandidate>, Color>(FidSearcher.FidCandidates, Color.Red),
                    new Tuple<List<FidCandidate>, Color>(mNonIsolatedFids, Color.Orange),
                    new Tuple<List<FidCandidate>, Color>(mColumnCandidates.SelectMany(c => c).ToList(), Color.Yellow),
                    new Tuple<List<FidCandidate>, Color>(CalibrationStripSegment.SelectMany(c => c.Fids).ToList(), Color.SpringGreen)
                }
            );
        }

        /// <summary>
        /// Reports the count left after each pipeline stage, the pattern offsets, and the validity
        /// result, followed by the image and searcher logs.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder logString = new StringBuilder();
            logString.Append($"# {nameof(mNonIsolatedFids)}: {mNonIsolatedFids.Count}");
            logString.Append($"# {nameof(mColumnCandidates)}: {mColumnCandidates.Count}");
            logString.Append($"# {nameof(CalibrationStripSegment)}: {CalibrationStripSegment.Count}");
            logString.Append("PatternIndexCandidates: " + String.Join(",", PatternIndexCandidates));
            logString.Append($"{nameof(IsValid)}: {IsValid}");
            if (!(mIsValidResult is null))
            {
                logString.Append("mIsValidResult: " + mIsValidResult);
            }
            logString.Append("CalImage: " + CalImage.LogInfo());
            logString.Append("FidSearcher: " + FidSearcher.LogInfo());
            return logString.ToString();
        }
    }

    /// <summary>
    /// Encodes one column of fids as an integer, with one bit per spacing step above the lowest fid
    /// among the column and its neighbours.
    /// </summary>
    public class CalStripColumn
    {
        public List<FidCandidate> Fids { get; }
        public int Value { get; }

        /// <summary>
        /// fidsInNeighboringColumns must not be empty, because its Min and Max are taken together
        /// with the column's own.
        /// </summary>
        public CalStripColumn(List<FidCandidate> fidsInColumn, List<FidCandidate> fidsInNeighboringColumns, double expectedFidSpacing)
        {
            {
                Fids = fidsInColumn;
                double patternMinCenterY = Math.Min(
                    fidsInColumn.Min(c => c.Center.Y),
                    fidsInNeighboringColumns.Min(c => c.Center.Y)
                );
                double patternLength = Math.Max(
                    fidsInColumn.Max(c => c.Center.Y),
                    fidsInNeighboringColumns.Max(c => c.Center.Y)
                ) - patternMinCenterY;
                // When the column and its neighbours together span less than 3.5 spacings, too
                // little of the strip is visible to place bits, so the code is 0.
                if (patternLength < expectedFidSpacing * 3.5)
                {
                    Value = 0;
                }
                else
                {
                    // For example, with a spacing of 20 and a minimum Y of 100, fids at Y = 100,
                    // 120, 160 and 180 round to offsets 0, 1, 3 and 4, which gives 1 + 2 + 8 + 16
                    // = 27.
                    Value = (int)fidsInColumn.Sum(
                        c => Math.Pow(2, Math.Round((c.Center.Y - patternMinCenterY) / expectedFidSpacing))
                    );
                }
            }
        }
    }
}
