using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// A silhouette: its window (upper left corner, width and height, in foam points unless it has
	/// been stretched to pixels) and one list of strips per row of the window.
	/// </summary>
	public class SilData
	{
		public XY Ulc { get; set; }

		/// <summary>
		/// -1 until a window size has been read, which the parser uses to spot a repeated LRC.
		/// </summary>
		public int Width { get; set; } = -1;
		public int Height { get; set; } = -1;

		public List<List<Strip>> RunCodes { get; set; }

		/// <summary>
		/// Scale from foam points to camera pixels, used by GetWcfRoi. 1 until the drawer's
		/// calibration is known.
		/// </summary>
		public double PixelsPerPoint { get; set; } = 1.0;

		public SilData()
		{
		}

		public SilData(XY ulc, int width, int height, List<List<Strip>> runCodes)
		{
			Ulc = ulc;
			Width = width;
			Height = height;
			RunCodes = runCodes;
		}

		/// <summary>
		/// Moves the window by the given offset; the run codes are relative to it and stay as they
		/// are.
		/// </summary>
		public void ApplyAdjustment(XY adjustment)
		{
			Ulc.X += adjustment.X;
			Ulc.Y += adjustment.Y;
		}

		/// <summary>
		/// Same window and same strips in every row. PixelsPerPoint is not compared.
		/// </summary>
		public bool IsMatch(SilData other)
		{
			if (other == null
			    || Ulc?.X != other.Ulc?.X || Ulc?.Y != other.Ulc?.Y
			    || Width != other.Width || Height != other.Height)
			{
				return false;
			}
			if (RunCodes == null || other.RunCodes == null)
			{
				return RunCodes == other.RunCodes;
			}
			return RunCodes.Count == other.RunCodes.Count
			       && RunCodes.Zip(other.RunCodes, (a, b) => a.SequenceEqual(b)).All(same => same);
		}

		/// <summary>
		/// The window scaled by a factor. Both edges are scaled and rounded, so neighbouring windows
		/// stay adjacent: Ulc.X 10 and Width 5 at 2.5 give X 25 and Width 13 (right edge 37.5 → 38).
		/// </summary>
		internal Rectangle GetScaledWindow(double scale)
		{
			var x = (int) Math.Round(Ulc.X * scale);
			var y = (int) Math.Round(Ulc.Y * scale);
			var right = (int) Math.Round((Ulc.X + Width) * scale);
			var bottom = (int) Math.Round((Ulc.Y + Height) * scale);
			return new Rectangle(x, y, right - x, bottom - y);
		}

		/// <summary>
		/// The window as a region of interest in camera pixels, scaled by PixelsPerPoint.
		/// </summary>
		public WcfRoi GetWcfRoi()
		{
			var window = GetScaledWindow(PixelsPerPoint);
			return new WcfRoi
			{
				X = window.X,
				Y = window.Y,
				Width = window.Width,
				Height = window.Height
			};
		}

		/// <summary>
		/// The pixels the silhouette covers: the lengths of all its strips. None when it has no run
		/// codes.
		/// </summary>
		public int CountPixels()
		{
			return RunCodes?.Sum(row => row.Sum(strip => strip.Length)) ?? 0;
		}

		public string LogInfo()
		{
			return $"ULC <{Ulc?.X}, {Ulc?.Y}> SIZE {Width} x {Height}";
		}
	}
}
