namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// Scales silhouettes from foam points to camera pixels.
	/// </summary>
	public static class SilStretcher
	{
		/// <summary>
		/// The FID holes are FID_CENTERLINE_SPACING_MM apart, so their spacing in pixels gives
		/// pixels per mm, and a foam point is 1/96 inch. Example: 90 pixels gives 10 px/mm, or
		/// 2.6458 pixels per foam point.
		/// </summary>
		public static double GetPixelsPerFoamPoint(double fidSpacingPixels)
		{
			return fidSpacingPixels / FoamConstants.FID_CENTERLINE_SPACING_MM * FoamConstants.MM_PER_INCH / FoamConstants.FOAM_POINTS_PER_INCH;
		}

		/// <summary>
		/// Returns a new silhouette with its window and pixels scaled by the factor; each target
		/// pixel takes the source pixel its centre falls in. The source is left unchanged.
		/// </summary>
		public static SilData StretchSilByScaleFactor(SilData sil, double scaleFactor)
		{
			var window = sil.GetScaledWindow(scaleFactor);
			var source = SilToMatrix.SilRunCodesToMatrix(sil);
			var target = new int[window.Width * window.Height];
			for (var y = 0; y < window.Height; y++)
			{
				var sourceY = (int) ((window.Y + y + 0.5) / scaleFactor) - sil.Ulc.Y;
				if (sourceY < 0 || sourceY >= sil.Height) continue;
				for (var x = 0; x < window.Width; x++)
				{
					var sourceX = (int) ((window.X + x + 0.5) / scaleFactor) - sil.Ulc.X;
					if (sourceX < 0 || sourceX >= sil.Width) continue;
					target[y * window.Width + x] = source[sourceY * sil.Width + sourceX];
				}
			}

			return new SilData(new XY(window.X, window.Y), window.Width, window.Height,
				SilToMatrix.MatrixToSilRunCodes(target, window.Width, window.Height));
		}
	}
}
