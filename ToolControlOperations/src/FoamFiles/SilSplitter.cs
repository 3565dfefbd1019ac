using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// Cuts silhouettes into pieces that fit one camera view.
	/// </summary>
	public static class SilSplitter
	{
		/// <summary>
		/// Cuts at the absolute column splitLine: the first piece holds the columns left of it, the
		/// second the columns from it on. A cut outside the window leaves one piece empty.
		/// </summary>
		public static SilData[] HorizontalSplit(SilData sil, int splitLine)
		{
			var leftWidth = Math.Max(0, Math.Min(sil.Width, splitLine - sil.Ulc.X));
			var leftRows = new List<List<Strip>>(sil.Height);
			var rightRows = new List<List<Strip>>(sil.Height);
			foreach (var row in sil.RunCodes)
			{
				var left = new List<Strip>();
				var right = new List<Strip>();
				foreach (var strip in row)
				{
					var end = strip.Offset + strip.Length;
					if (strip.Offset < leftWidth)
					{
						left.Add(new Strip(strip.Offset, Math.Min(end, leftWidth) - strip.Offset));
					}
					if (end > leftWidth)
					{
						var start = Math.Max(strip.Offset, leftWidth);
						right.Add(new Strip(start - leftWidth, end - start));
					}
				}
				leftRows.Add(left);
				rightRows.Add(right);
			}

			return new[]
			{
				new SilData(new XY(sil.Ulc.X, sil.Ulc.Y), leftWidth, sil.Height, leftRows) { PixelsPerPoint = sil.PixelsPerPoint },
				new SilData(new XY(sil.Ulc.X + leftWidth, sil.Ulc.Y), sil.Width - leftWidth, sil.Height, rightRows) { PixelsPerPoint = sil.PixelsPerPoint }
			};
		}

		/// <summary>
		/// Cuts the silhouette into bands of at most maxVerticalSize rows, top to bottom.
		/// </summary>
		public static List<SilData> VerticalSplit(SilData sil, int maxVerticalSize)
		{
			var result = new List<SilData>();
			for (var top = 0; top < sil.Height; top += maxVerticalSize)
			{
				var height = Math.Min(maxVerticalSize, sil.Height - top);
				var rows = sil.RunCodes.Skip(top).Take(height).Select(r => r.ToList()).ToList();
				result.Add(new SilData(new XY(sil.Ulc.X, sil.Ulc.Y + top), sil.Width, height, rows) { PixelsPerPoint = sil.PixelsPerPoint });
			}
			return result;
		}
	}
}
