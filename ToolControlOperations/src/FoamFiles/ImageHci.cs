using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// A picture held as hue, chroma and intensity per pixel, row-major.
	/// </summary>
	public class ImageHci : AbstractImageArray
	{
		public PixelHCI[] Pixels { get; }

		public ImageHci(Bitmap bitmap)
			: base(bitmap.Width, bitmap.Height)
		{
			var argb = new int[Width * Height];
			var bitmapData = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				// Row by row, because the stride may be larger than Width*4.
				for (var y = 0; y < Height; y++)
				{
					Marshal.Copy(bitmapData.Scan0 + y * bitmapData.Stride, argb, y * Width, Width);
				}
			}
			finally
			{
				bitmap.UnlockBits(bitmapData);
			}
			Pixels = argb.Select(p => new PixelHCI(p)).ToArray();
		}

		/// <summary>
		/// Averages the darkest share (darkestFraction) of the valid pixels in the centred part of
		/// the image (centreFraction of its width and height), which is taken to be bare foam. The
		/// hue is averaged round its circle. Invalid when that part holds no valid pixel.
		/// </summary>
		public PixelHCI GetAverageScorePixel(double centreFraction, double darkestFraction, StringBuilder log)
		{
			var sampleWidth = (int) (Width * centreFraction);
			var sampleHeight = (int) (Height * centreFraction);
			var left = (Width - sampleWidth) / 2;
			var top = (Height - sampleHeight) / 2;

			var samples = Enumerable.Range(top, sampleHeight)
				.SelectMany(y => Enumerable.Range(left, sampleWidth).Select(x => Pixels[y * Width + x]))
				.Where(p => p.IsValid)
				.OrderBy(p => p.Intensity)
				.ToList();
			var count = Math.Max(1, (int) (samples.Count * darkestFraction));
			var darkest = samples.Take(count).ToList();
			if (darkest.Count == 0)
			{
				log?.AppendLine("No valid pixels to sample the foam color");
				return new PixelHCI(0, 0, 0, false);
			}

			var angle = 2 * Math.PI / PixelHCI.FULL_RANGE_HUE;
			var hueAngle = Math.Atan2(darkest.Sum(p => Math.Sin(p.Hue * angle)), darkest.Sum(p => Math.Cos(p.Hue * angle)));
			var hue = (int) Math.Round(hueAngle / angle);
			if (hue < 0) hue += PixelHCI.FULL_RANGE_HUE;
			var result = new PixelHCI((byte) (hue % PixelHCI.FULL_RANGE_HUE),
				(byte) Math.Round(darkest.Average(p => p.Chroma)),
				(byte) Math.Round(darkest.Average(p => p.Intensity)),
				true);
			log?.AppendLine($"Foam color sampled from {darkest.Count} of {samples.Count} pixels: hue {result.Hue}, chroma {result.Chroma}, intensity {result.Intensity}");
			return result;
		}
	}
}
