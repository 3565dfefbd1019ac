/*
 * Holds one connected blob of pixels from a thresholded image and derives its extent, mean centre
 * and a perimeter-to-area score. Each derived value is computed on first read and cached in a
 * nullable field, so later reads reuse it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class FidCandidate
    {
        /// <summary>
        /// Count of blob pixels that touch at least one non-thresholded neighbour, as supplied by
        /// the searcher.
        /// </summary>
        private int mPerimeter;

        private Size? mSize = null;
        private System.Windows.Point? mCenter = null;
        private double? mCircularity = null;

        public List<Point> Pixels { get; }
        /// <summary>
        /// Extent is max minus min, so a blob spanning columns 10 to 29 has width 19, and a single
        /// pixel gives 0 by 0.
        /// </summary>
        public Size Size => this.mSize ?? (Size)(this.mSize = new Size(this.Pixels.Max(p => p.X) - this.Pixels.Min(p => p.X), this.Pixels.Max(p => p.Y) - this.Pixels.Min(p => p.Y))).Value;
        public System.Windows.Point Center => this.mCenter ?? (System.Windows.Point)(this.mCenter = new System.Windows.Point(this.Pixels.Select(p => p.X).Average(), this.Pixels.Select(p => p.Y).Average())).Value;
        /// <summary>
        /// Perimeter squared over pixel count; for example, perimeter 40 over 100 pixels gives 16,
        /// so ragged or thin blobs score higher than compact ones.
        /// </summary>
        public double Circularity => this.mCircularity ?? (double)(this.mCircularity = (this.mPerimeter * this.mPerimeter) / (double)this.Pixels.Count).Value;

        public FidCandidate(List<int> pixelIndices, int resolutionH, int perimeter)
        {
            // Flat indices are split using resolutionH as the row length; with 640, index 1300
            // maps to (20, 2).
            this.Pixels = pixelIndices.Select(p => new Point(p % resolutionH, p / resolutionH)).ToList();
            this.mPerimeter = perimeter;
        }

        public double Distance(FidCandidate fid)
        {
            return this.Distance(fid.Center.X, fid.Center.Y);
        }

        public double Distance(double x, double y)
        {
            return Math.Sqrt(Math.Pow(x - this.Center.X, 2) + Math.Pow(y - this.Center.Y, 2));
        }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(FidCandidate)}");
            info.Append($"{nameof(this.Size)} = {this.Size}; ");
            info.Append($"{nameof(this.Center)} = {this.Center}; ");
            info.Append($"{nameof(this.Circularity)} = {this.Circularity}; ");
            info.Append($"# of {nameof(this.Pixels)} = {this.Pixels.Count}; ");
            return info.ToString();
        }
    }
}
