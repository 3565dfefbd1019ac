using System;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// Hue, chroma and intensity from RGB. Hue uses a 256-step circle with red at 0, green near 85
	/// and blue near 170.
	/// </summary>
	public struct PixelHCI //calculated in HSI because that's how we think - this is a really useful colorspace for image processing without any color restrictions.
	{
		public const int FULL_RANGE_HUE = 256;

		public bool IsValid;
		public byte Hue; //256 color circle
		public byte Chroma; //represents SATURATION because BRIGHTNESS WISE A SATURATED PIXEL IS THE SAME VALUE AS AN ACHROMATIC PIXEL.  Can be thought of as distance from center axis of the cone.
		public byte Intensity; //What you might otherwise call BRIGHTNESS.  It would be the AVERAGE between RGB widths.

		public PixelHCI(byte hue, byte chroma, byte intensity, bool isValid)
		{
			Hue = hue;
			Chroma = chroma;
			Intensity = intensity;
			IsValid = isValid;
		}

		public PixelHCI(int argbPixel)
		{
			//Get 32-bit ARGB value into its component bytes
			var red = (argbPixel & 0x00FF0000) >> 16;
			var green = (argbPixel & 0x0000FF00) >> 8;
			var blue = (argbPixel & 0x000000FF);

			//Now convert from RGB into HCI (because that's how we humans think).
			if (red > 0 && green > 0 && blue > 0)
			{
				IsValid = true;

				if (red >= Math.Max(green, blue))
				{
					//Red is dominant.
					Chroma = (byte) (red - Math.Min(green, blue));
					if (Chroma > 0)
					{
						// A negative hue, from red-dominant pixels with blue above green, wraps by
						// 256. Example: R200 G50 B100 gives -8, stored as 248.
						var stupidAssHue = (int) ((double) (green - blue) / Chroma * FULL_RANGE_HUE / 6);
						if (stupidAssHue >= 0)
							Hue = (byte) stupidAssHue;
						else
							Hue = (byte) (stupidAssHue + FULL_RANGE_HUE);
					}
					else
					{
						Chroma = 0;
						Hue = 0;
					}
				}
				else if (green >= Math.Max(red, blue))
				{
					//Green is Dominant
					Chroma = (byte) (green - Math.Min(red, blue));
					if (Chroma > 0)
					{
						Hue = (byte) (((double) (blue - red) / Chroma + 2) * FULL_RANGE_HUE / 6);
					}
					else
					{
						Chroma = 0;
						Hue = 0;
					}
				}
				else if (blue >= Math.Max(red, green))
				{
					//Blue is dominant
					Chroma = (byte) (blue - Math.Min(red, green));
					if (Chroma > 0)
					{
						Hue = (byte) (((double) (red - green) / Chroma + 4) * FULL_RANGE_HUE / 6);
					}
					else
					{
						Chroma = 0;
						Hue = 0;
					}
				}
				else
				{
					Chroma = 0;
					Hue = 0;
				}

				// Integer average. Example: 10, 20 and 31 gives 20.
				Intensity = (byte) ((red + green + blue) / 3);
			}
			else
			{
				IsValid = false;
				Chroma = 0;
				Hue = 0;
				Intensity = 0;
			}
		}
	}
}
