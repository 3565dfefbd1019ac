namespace ToolControlOperations.FoamFiles
{
	public static class SilRotater
	{
		/// <summary>
		/// Returns a new silhouette turned 90 degrees clockwise: width and height swap, and the
		/// pixel at (x, y) of the window moves to (Height - 1 - y, x). The corner's coordinates swap
		/// as well, since the camera's axes are the drawer's axes exchanged.
		/// </summary>
		public static SilData RotateSil90DegCW(SilData sil)
		{
			var source = SilToMatrix.SilRunCodesToMatrix(sil);
			var width = sil.Height;
			var height = sil.Width;
			var target = new int[width * height];
			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					target[y * width + x] = source[(sil.Height - 1 - x) * sil.Width + y];
				}
			}

			return new SilData(new XY(sil.Ulc.Y, sil.Ulc.X), width, height,
				SilToMatrix.MatrixToSilRunCodes(target, width, height))
			{
				PixelsPerPoint = sil.PixelsPerPoint
			};
		}
	}
}
