using System.Drawing;
using System.Linq;
using System.Text;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Abstraction class for the set of corrections to one CalibrationStripFinder.  The corrections are applied in the
    /// sequence fidSpacing -> origin -> RCP.  Once an item in the sequence is applied, the previous item/s must not
    /// be applied again.  In other words, once CalibrationStripRcpCorrected is applied, neither 
    /// CalibrationStripDewarpCorrected nor CalibrationStripHorizontalAlignment can be calculated again.
    /// </summary>
    public class CalibrationStripCorrections
    {
        /// <summary>
        /// Set from outside; nothing in this class assigns it, and both full CreateRcp overloads
        /// read it, so it must be set before CreateRcp() is called.
        /// </summary>
        public double FidSpacingInDewarpedSpace { get; set; }

        /// <summary>Read-only property to access the Finder's FidSpacing.</summary>
        public double FidSpacingInRawSpace => Finder.FidSpacing;

        /// <summary>Host the CalStripColumns detected.</summary>
        public CalibrationStripFinder Finder { get; }

        /// <summary>
        /// Once we have interpreted a clump of colored pixels as to what part of the pattern they make up, we regard
        /// the clump as viewing a window on the larger Cal Strip contiguous image.  The key part is the Cal Strip
        /// offset of the first retrieved column, along with the origin point of the cal strip image, which we call
        /// the ViewOrigin.  The ViewOrigin is used in a few downstream corrections calculations (e.g., dewarping),
        /// and is taken from CalibrationStripHorizontalAlignmentCorrected's ColumnStart, unless it gets overridden.
        /// </summary>
        private System.Drawing.Point? mViewOrigin;
        /// <summary>
        /// Reading this before HorizontalAlignment exists throws, unless a column start override
        /// was given to the constructor, because the lazy path reads
        /// HorizontalAlignment.ColumnStart.
        /// </summary>
        public System.Drawing.Point ViewOrigin
        {
            get 
            {
                // The lazy path only runs when the constructor got no override; with an override
                // mViewOrigin is already set and mSetColumnStart stays null.
                if (!mViewOrigin.HasValue)
                    mSetColumnStart(HorizontalAlignment.ColumnStart);
                // The first read fixes the origin, so ColumnStart must hold its final value before
                // the first read; later changes to ColumnStart are not picked up.
                return mViewOrigin.Value;
            }
            set 
            {
                mViewOrigin = value;
            }
        }

        /// <summary>Constructor used when doing a full calibration.</summary>
        public CalibrationStripCorrections(CalibrationStripFinder finder, int cameraViewStartingRow, int? columnStartOverride = null)
        {
            Finder = finder;
            
            // With an override the origin is fixed now. Otherwise it waits until horizontal
            // alignment has produced a ColumnStart.
            if (columnStartOverride.HasValue)
                ViewOrigin = new System.Drawing.Point(columnStartOverride.Value, cameraViewStartingRow);
            else
                mSetColumnStart = columnStart => ViewOrigin = new Point(columnStart, cameraViewStartingRow);
        }

        /// <summary>Holds the delegate that lazy calculates ViewOrigin.</summary>
        private System.Action<int> mSetColumnStart;

        /// <summary>Basically overrides ToString() so we can get detail info around key steps in the correction's chain.</summary>
        public string LogInfo()
        {
            var bldr = new StringBuilder();

            bldr.Append(string.Format("{0}:{1};", "CameraId", Finder.CameraId));
            // Rcp must already have been created, or this throws.
            bldr.Append("Rcp = " + Rcp.LogInfo());

            return bldr.ToString();
        }

        /// <summary>This is the presumptive reference fid, based on the final PatternIndex.</summary>
        public int ReferenceFidPatternIndex { get; private set; }

        /// <summary>
        /// The intent here is to establish a prosective reference fid, from which the block-ness of its left/odd
        /// pattern indexes will be the ones we use, from which we then calculate blockness.
        /// 
        /// The purpose for the lastPatternIndex parameter is to deal with the right strip.  We do not know if the
        /// left strip is using even/odd as its normal alternation, or odd/even.  While we may not set the reference
        /// fid for the right strip to the exact same fid as the left strip, we anticipate it to be one exactly
        /// FidSpacingInRawSpace units higher and one or two pattern indexes greater.  We simply need to make sure
        /// we don't make it two or three pattern indexes greater.  The patternIndexCandidates is ordered by cal
        /// strip column, i.e., simply by rows.mFidCandidates, and, for each row, by left strip or right strip.  This
        /// algorithm assumes that any reference fid for the right strip is on a greater row than that for the left
        /// strip.  Accordingly, the first patternIndexCandidate in the right strip's segment will be the correct
        /// reference fid.
        /// </summary>
        public void SetReferenceFid(int lastPatternIndex)
        {
            // Segments are ranked by how far their mean fid X lies from the image's horizontal
            // centre, so the two nearest the middle are the candidates.
            int halfway = Finder.CalImage.Resolution.Width / 2;
            var sortedSegments = Finder.CalibrationStripSegment.OrderBy(s => System.Math.Abs(halfway - s.Fids.Average(f => f.Center.X))).ToList();
            var rowNearestA = sortedSegments.First();
            // Needs at least two segments, each with at least one fid, or First throws.
            var rowNearestB = sortedSegments.Skip(1).First();
            var fidA = rowNearestA.Fids.First();
            var fidB = rowNearestB.Fids.First();

            // Use rowNearestB if fidA lies below fidB less half a fid spacing.
            if (fidA.Center.Y > fidB.Center.Y - (FidSpacingInRawSpace / 2))
                rowNearestA = rowNearestB;

            // The segment's position in the list shifts every pattern index candidate by the same
            // amount.
            int offset = Finder.CalibrationStripSegment.IndexOf(rowNearestA);
            // Takes the first shifted candidate at or above lastPatternIndex. It throws if none
            // qualifies, so the right strip must be passed a reachable minimum.
            ReferenceFidPatternIndex = Finder
                .PatternIndexCandidates
                .Select (c => c + offset)
                .First (pi => pi >= lastPatternIndex);

            // Must run before CreateHorizontalAlignment and CreateRcp, which both consume this fid
            // and ReferenceFidPatternIndex.
            mReferenceFidCalibrationRaw = rowNearestA.Fids.First();
        }

        /// <summary>Hold the reference fid for all corrections chained off this one.</summary>
        private FidCandidate mReferenceFidCalibrationRaw;

        /// <summary>
        /// In CalibrationStripCameraWorkerState.CalibrationInspectionRaw we add images/found fids to Camera.
        /// Once all images from all cameras in a worker have been added, we bring the columns from all the cameras
        /// in the worker together, looking into the various camera's column candidates to arrive at consistent
        /// spois, as confirmed from PatternIndex fids.
        /// </summary>
        public CalibrationStripHorizontalAlignmentCorrected HorizontalAlignment { get; private set; }

        /// <summary>
        /// Once the ReferenceFidPatternIndex is determined then we may calculate the horizontal alignment based upon
        /// the segments.
        /// </summary>
        public CalibrationStripHorizontalAlignmentCorrected CreateHorizontalAlignment(int columnStartOverride = -1)
        {
            // A value of -1 means no override, so the column start is calculated.
            HorizontalAlignment = new CalibrationStripHorizontalAlignmentCorrected(Finder, mReferenceFidCalibrationRaw, ReferenceFidPatternIndex, columnStartOverride);
            return HorizontalAlignment;
        }

        /// <summary>Generator for CalStripFinder2Set.Calculate2FidSpacings().</summary>
        public CalibrationStripDewarpCorrected Dewarp { get; private set; }
        public CalibrationStripDewarpCorrected CreateDewarp(double targetFidSpacing)
        {
            // Reads ViewOrigin, so horizontal alignment, or a constructor override, must already
            // be in place.
            Dewarp = new CalibrationStripDewarpCorrected(Finder, targetFidSpacing, ViewOrigin);
            return Dewarp;
        }
        public CalibrationStripDewarpCorrected CreateDewarp(CalibrationStripDewarpCorrected dewarpOverride)
        {
            // Reuses another camera's dewarp so both cameras are corrected alike, but with this
            // camera's finder and origin.
            Dewarp = new CalibrationStripDewarpCorrected(Finder, dewarpOverride, ViewOrigin);
            return Dewarp;
        }

        /// <summary>Implementor for CalStripFinderRotationMapping.Calculate().</summary>
        public CalibrationStripRcpCorrected Rcp { get; private set; }
        public CalibrationStripRcpCorrected CreateRcp(ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData.AffineTransform rcpOverride)
        {
            // Dewarp must exist first; the RCP is built on the dewarped space.
            Rcp = new CalibrationStripRcpCorrected(Dewarp, rcpOverride);
            return Rcp;
        }

        /// <summary>
        /// Later cameras are expressed relative to the anchor. anchorToMaster additionally ties a
        /// second strip to the first strip's frame.
        /// </summary>
        public CalibrationStripRcpCorrected CreateRcp(CalibrationStripRcpCorrected anchor, CalibrationStripRcpCorrected anchorToMaster = null)
        {
            Rcp = new CalibrationStripRcpCorrected(Dewarp, FidSpacingInDewarpedSpace, mReferenceFidCalibrationRaw, ReferenceFidPatternIndex, anchor, anchorToMaster);
            return Rcp;
        }

        /// <summary>
        /// Standalone RCP with no anchor; used for the first camera of each strip.
        /// </summary>
        public CalibrationStripRcpCorrected CreateRcp()
        {
            Rcp = new CalibrationStripRcpCorrected(Dewarp, FidSpacingInDewarpedSpace, mReferenceFidCalibrationRaw, ReferenceFidPatternIndex);
            return Rcp;
        }
    }
}
