/*
 * Locates the position strip in a calibration image as a vertical run of fid rows whose per-row
 * codes match the front half of the known strip pattern. The constructor runs the whole search at
 * once. FidSearcher supplies candidates, and RemoveIsolatedFids filters them. SearchHorizontally
 * slides a two-column window across them, FindRowCandidates groups each window into rows, and
 * FindLongestContinuousStripSegment keeps the longest matching run. The result in
 * mPositionStripSegment feeds IsValid, the column centre, GetFidSpacing and a lazily built debug
 * image that marks all three stages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows;
using System.Windows.Media;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI.Shared.Images;
using Point = System.Windows.Point;


namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class PositionStripFinder : IFinder
    {
        /// <summary>
        /// Fewest neighbouring candidates a fid needs and fewest rows a segment needs; the same
        /// threshold decides IsValid and whether GetFidSpacing returns a value.
        /// </summary>
        private const int MIN_NUM_ROWS = 5;
        private double mExpectedFidSpacing;
        public FidSearcher FidSearcher;
        
        /// <summary>
        /// Output of RemoveIsolatedFids: the input of the horizontal search, and the yellow markers
        /// in the debug image.
        /// </summary>
        private List<FidCandidate> mNonIsolatedFids;
        /// <summary>
        /// Rows of the best segment, top to bottom; empty rather than null once the constructor
        /// returns.
        /// </summary>
        private List<PositionStripRow> mPositionStripSegment;

        private int[] mImageData;


        public int CenterXInCalibrationRawSpace
        {
            get
            {
                // Takes the midpoint of the leftmost and rightmost strip fids; X values 100 and
                // 120 give 110. An empty segment makes First throw, which is why CreateImageData
                // reads this only when IsValid.
                var rowCxs = mPositionStripSegment.SelectMany(s => s.Fids).Select(f => f.Center.X).OrderBy(x => x).ToList();
                var minRowCx = rowCxs.First();
                var maxRowCx = rowCxs.Last();
                if (maxRowCx - minRowCx < mExpectedFidSpacing / 2) throw new Exception("Not enough spacing between columns");
                return (int) Math.Round((maxRowCx + minRowCx) / 2 );
            }
        }

        public CalibrationImage CalImage { get; }

        /// <summary>
        /// Only the front half of the pattern is kept, joined with "-". A segment then matches by
        /// substring, so a segment joined the same way matches only on whole row values, in order.
        /// </summary>
        private string mFrontHalfPatternString = string.Join(
            "-",
            CalibrationConstants.PositionStrip.POSITION_STRIP_PATTERN.Take(CalibrationConstants.PositionStrip.POSITION_STRIP_PATTERN.Length / 2));

        /// <summary>
        /// The search runs here, so the finder is complete as soon as it exists. FidSearcher must
        /// be built first because FindPositionStrip reads its candidates.
        /// </summary>
        public PositionStripFinder(CalibrationImage calImage, double expectedFidSpacing)
        {
            CalImage = calImage;
            mExpectedFidSpacing = expectedFidSpacing;
            FidSearcher = new FidSearcher(calImage, expectedFidSpacing);
            FindPositionStrip();
        }

        private bool IsInPatternFrontHalf(List<PositionStripRow> segment)
        {
            // Example: rows coded 1, 3, 2 join to "1-3-2", which must occur in the front-half
            // string. A one-row segment matches whenever its value appears there.
            return mFrontHalfPatternString.Contains(string.Join("-", segment.Select(c => c.Value)));
        }

        private void FindPositionStrip()
        {
            mNonIsolatedFids = RemoveIsolatedFids(FidSearcher.FidCandidates);
            mPositionStripSegment = SearchHorizontally(mNonIsolatedFids);
        }

        /// <summary>
        /// Keeps a fid only if one of two X windows around it looks like a stretch of strip. The
        /// window needs at least MIN_NUM_ROWS candidates spread over two columns and at least 3.5
        /// spacings tall, one of them between 0.5 and 1.91 spacings from the fid.
        /// </summary>
        private List<FidCandidate> RemoveIsolatedFids(List<FidCandidate> fidCandidates)
        {
            List<FidCandidate> nonIsolatedFid = new List<FidCandidate>();
            
            foreach (var fid in fidCandidates)
            {
                // The windows place the fid in the right column (1.5 spacings left, 0.5 right) or
                // the left column (0.5 left, 1.5 right). With spacing 20 and X 100 they are
                // (70,110) and (90,130), bounds exclusive.
                var searchRegion = new []
                {
                    new { min = fid.Center.X - mExpectedFidSpacing * 1.5, max = fid.Center.X + mExpectedFidSpacing * 0.5}, 
                    new { min = fid.Center.X - mExpectedFidSpacing * 0.5, max = fid.Center.X + mExpectedFidSpacing * 1.5}
                };
                foreach (var range in searchRegion)
                {
                    // The fid itself lies inside both windows, so it counts towards the five.
                    var neighborCandidates = fidCandidates.Where(f => f.Center.X > range.min && f.Center.X < range.max).ToList();
                    if (neighborCandidates.Count < MIN_NUM_ROWS) continue;
                    if (neighborCandidates.Select(f => f.Center.X).Max() - neighborCandidates.Select(f => f.Center.X).Min() <
                        mExpectedFidSpacing / 2) continue;
                    if (neighborCandidates.Select(f => f.Center.Y).Max() - neighborCandidates.Select(f => f.Center.Y).Min() <
                        mExpectedFidSpacing * 3.5) continue;
                    if (!neighborCandidates.Select(f => f.Distance(fid))
                        .Any(d => d > mExpectedFidSpacing / 2 && d < mExpectedFidSpacing * 1.91)) continue;
                    nonIsolatedFid.Add(fid);
                    // One passing window is enough, and the break stops the fid from being added
                    // twice.
                    break;
                }
            }

            return nonIsolatedFid;
        }

        /// <summary>
        /// Each pass takes a window 1.5 spacings wide starting at currentX, enough for both strip
        /// columns. A later window replaces the result only with strictly more rows, so ties keep
        /// the leftmost. An empty input returns an empty list.
        /// </summary>
        private List<PositionStripRow> SearchHorizontally(List<FidCandidate> fidCandidates)
        {
            var startingSegments = new List<PositionStripRow>();
            if (fidCandidates.Count == 0) return startingSegments;
            var currentX = fidCandidates.Select(f => f.Center.X).Min();
            var maxX = fidCandidates.Select((f) => f.Center.X).Max();
            while (currentX <= maxX)
            {
                var columnCandidates = fidCandidates
                    .Where(f => f.Center.X >= currentX && f.Center.X < currentX + mExpectedFidSpacing * 1.5).ToList();
                var rowCandidates = FindRowCandidates(columnCandidates);
                var positionStripRow = FindLongestContinuousStripSegment(rowCandidates);
                if (startingSegments.Count < positionStripRow.Count) startingSegments = positionStripRow;
                // Steps to the nearest fid more than half a spacing right of the window start, so
                // each distinct column starts one window. With spacing 20 and columns at 100, 120
                // and 140, windows start at 100, 120, then 140, and the loop ends when no fid is
                // left.
                var leftFids = fidCandidates.Select(f => f.Center.X).Where(x => x > currentX + mExpectedFidSpacing * 0.5)
                    .ToList();
                currentX = leftFids.Count == 0 ? maxX + 1 : leftFids.Min();
            }

            return startingSegments;
        }

        private List<List<FidCandidate>> FindRowCandidates(List<FidCandidate> fidCandidates)
        {
            var rowCandidates = new List<List<FidCandidate>>();
            // Greedy grouping by Y: each group starts at the topmost remaining fid and takes the
            // next fids that are less than half a spacing below that first one. With spacing 20, Y
            // values 100, 105, 112, 130 give {100,105}, {112}, {130}.
            var queue = new Queue<FidCandidate>(fidCandidates.OrderBy(f => f.Center.Y));
            while (queue.Count > 0)
            {
                var f = queue.Dequeue();
                var congregatedRow = new List<FidCandidate> {f};
                while (queue.Count > 0)
                {
                    var next = queue.Peek();
                    if (next.Center.Y < f.Center.Y + mExpectedFidSpacing / 2)
                        congregatedRow.Add(queue.Dequeue());
                    else
                        break;
                }

                // A strip row holds at most two fids, so groups of three or more are dropped, not
                // split.
                if (congregatedRow.Count > 2) continue;
                // Sorted by X so First() is the leftmost fid, the one the gap test compares.
                rowCandidates.Add(congregatedRow.OrderBy(f => f.Center.X).ToList());
            }

            return rowCandidates;
        }

        /// <summary>
        /// Walks rows top to bottom, growing a segment whose first row index is segmentStartY. A Y
        /// gap over 1.5 spacings closes the segment and restarts at the current row. A segment that
        /// leaves the front-half pattern is closed, then trimmed from the top until it matches
        /// again.
        /// </summary>
        private List<PositionStripRow> FindLongestContinuousStripSegment(List<List<FidCandidate>> rowCandidates)
        {
            var searchResult = new List<PositionStripRow>();
            if (rowCandidates.Count < MIN_NUM_ROWS) return searchResult;
            int segmentStartY = 0;
            // Every row gets all fids of the window, so each row codes its fids against the same
            // left edge and width.
            var allFids = rowCandidates.SelectMany(r => r).ToList();
            var segment = new List<PositionStripRow>
            {
                new PositionStripRow(rowCandidates[0], allFids, mExpectedFidSpacing)
            };
            for (var i = 1; i < rowCandidates.Count; i++)
            {
                segment.Add(new PositionStripRow(rowCandidates[i], allFids, mExpectedFidSpacing));

                // With spacing 20, rows at Y 100, 120, 150 are continuous (gaps 20 and 30), while
                // 100 then 131 is a break.
                if (rowCandidates[i].First().Center.Y - rowCandidates[i - 1].First().Center.Y >
                    mExpectedFidSpacing * 1.5)
                {
                    // i - segmentStartY counts the rows before row i, and one less than that is
                    // compared with the best count. With segmentStartY 0 and a gap at i 6, the six
                    // rows are stored only if 5 exceeds the best count.
                    if (i-1 - segmentStartY > searchResult.Count)
                    {
                        // Row i is already in the segment but lies past the gap, so it is left
                        // out.
                        searchResult = segment.Take(segment.Count - 1).ToList();
                    }

                    segmentStartY = i;
                    // The new segment starts from row i alone.
                    segment = new List<PositionStripRow> {segment.Last()};
                }
                else if (!IsInPatternFrontHalf(segment)){
                    if (i-1 - segmentStartY > searchResult.Count)
                    {
                        searchResult = segment.Take(segment.Count - 1).ToList();
                    }

                    // Each removed top row advances segmentStartY. At worst the loop stops with
                    // only row i left.
                    for (int j = segment.Count - 1; j > 0; j--)
                    {
                        segmentStartY++;
                        segment.RemoveAt(0);
                        if (IsInPatternFrontHalf(segment))
                        {
                            break;
                        }
                    }
                }
                else if (i == rowCandidates.Count - 1)
                {
                    // Reached only when the last row continues a matching segment; the segment is
                    // then stored whole, including row i.
                    if (i - segmentStartY > searchResult.Count)
                    {
                        searchResult = segment.ToList();
                    }
                }
            }

            return searchResult;
        }

        public double? GetFidSpacing(CalibrationStripDewarpCorrected dewarp = null)
        {
            // Returns null rather than an estimate when the strip has too few rows.
            if (mPositionStripSegment == null || mPositionStripSegment.Count < MIN_NUM_ROWS) return null;
            List<Point> middlePoints;
            // With a dewarp, centres are mapped from raw into dewarped coordinates first, so the
            // result is in dewarped pixels.
            if (dewarp == null) middlePoints = mPositionStripSegment.SelectMany(s => s.Fids).Select(f =>
            {
                return f.Center;
            }).ToList();
            else middlePoints = mPositionStripSegment.SelectMany(s => s.Fids).Select(f =>
            {
                return dewarp.FromCalibrationRawToCalibrationDewarped(f.Center);
            }).ToList();
            
            // Averages CalculateSpacing over every unordered pair of strip fids, n(n-1)/2 pairs; 6
            // fids give 15.
            return middlePoints.SelectMany((f, idx) =>
                middlePoints.Skip(idx + 1).Select(f2 => CalculateSpacing(f, f2))).Select(s => s).Average();
        }
        
        private double CalculateSpacing(Point fid1, Point fid2)
        {
            var xDist = Math.Abs(fid1.X - fid2.X);
            var yDist = Math.Abs(fid1.Y - fid2.Y);
            // Counts the row steps between the two fids by rounding the Y distance over the
            // expected spacing.
            var rowDist = Math.Round(yDist / mExpectedFidSpacing);
            // Fids in different columns are taken as one spacing apart in X, so the distance is
            // divided by sqrt(1 + rowDist²). For example, X 20 and Y 20 with spacing 20 give 28.28
            // / 1.414 = 20.
            var distance = Math.Sqrt(xDist * xDist + yDist * yDist);
            //Some position strips have nonuniform column spacing
            if (xDist > mExpectedFidSpacing / 2) return distance / Math.Sqrt(1 + rowDist * rowDist);
            // Same column: Y 40 apart with spacing 20 is 2 steps, so 40 / 2 = 20.
            return distance / rowDist;
        }



        /// <summary>
        /// Needs five or more rows; the column indicators in the debug image are drawn only then.
        /// </summary>
        public bool IsValid => mPositionStripSegment.Count >= MIN_NUM_ROWS;
        public System.Drawing.Size Resolution => CalImage.Resolution;

        public int[] ImageData
        {
            get
            {
                // Built on first read and cached; later reads return the same array.
                if (mImageData == null) CreateImageData();
                return mImageData;
            }
        }

        private void CreateImageData()
        {
            mImageData = new CalibrationImageDebayered(CalImage).ImageData;
            if(IsValid){
                // Gold marks the strip centre; orange marks one expected spacing either side of
                // it.
                mImageData.AddColumnIndicator(CalImage.Resolution,
                    CenterXInCalibrationRawSpace, System.Drawing.Color.Gold);
                mImageData.AddColumnIndicator(CalImage.Resolution,
                    (int) Math.Round(CenterXInCalibrationRawSpace - mExpectedFidSpacing), System.Drawing.Color.Orange);
                mImageData.AddColumnIndicator(CalImage.Resolution,
                    (int) Math.Round(CenterXInCalibrationRawSpace + mExpectedFidSpacing), System.Drawing.Color.Orange);
            }
            
            // Three marker layers: every candidate in red, non-isolated ones in yellow, strip fids
            // in spring green.
            FidCandidateExtensions.AddFidIndicators(mImageData, CalImage.Resolution, new List<Tuple<List<FidCandidate>, System.Drawing.Color>>
            {
                new Tuple<List<FidCandidate>, System.Drawing.Color>(FidSearcher.FidCandidates, System.Drawing.Color.Red),
                new Tuple<List<FidCandidate>, System.Drawing.Color>(mNonIsolatedFids, System.Drawing.Color.Yellow),
                new Tuple<List<FidCandidate>, System.Drawing.Color>(
                    mPositionStripSegment.SelectMany(c => c.Fids).ToList(), System.Drawing.Color.SpringGreen)
            });
        }

        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append($"# {nameof(mNonIsolatedFids)}: {mNonIsolatedFids.Count}");
            sb.Append($"# {nameof(mPositionStripSegment)}: {mPositionStripSegment.Count}");
            sb.Append($"{nameof(IsValid)}: {IsValid}");

            sb.Append("CalImage: " + CalImage.LogInfo());
            sb.Append("FidSearcher: " + FidSearcher.LogInfo());
            return sb.ToString();
        }
        
        private class PositionStripRow
        {
            /// <summary>
            /// The row's one or two fids, sorted by X.
            /// </summary>
            public List<FidCandidate> Fids { get; }

            /// <summary>
            /// Occupancy code with bit k set for a fid about k spacings right of the window's
            /// leftmost fid. So 1 means left column only, 2 right only, 3 both, and 0 means the
            /// window is wider than 1.5 spacings.
            /// </summary>
            public int Value { get; }

            public PositionStripRow(List<FidCandidate> fids, List<FidCandidate> neighborRowFids, double expectedFidSpacing)
            {
                Fids = fids;
                var patternMinX = neighborRowFids.Min(c => c.Center.X);
                var patternWidth = neighborRowFids.Max(c => c.Center.X) - patternMinX;
                if (patternWidth > expectedFidSpacing * 1.5)
                {
                    Value = 0;
                }
                else
                {
                    // Example: spacing 20, leftmost X 100, fids at 100 and 121 give 2^0 +
                    // 2^round(1.05) = 1 + 2 = 3.
                    Value = (int) Fids.Sum(c => Math.Pow(2, Math.Round((c.Center.X - patternMinX) / expectedFidSpacing)));
                }
            }
        }
    }
}
