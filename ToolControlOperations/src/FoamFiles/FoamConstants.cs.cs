namespace ToolControlOperations.FoamFiles
{
	public static class FoamConstants
	{
		public const double MM_PER_INCH = 25.4;
		public const double FID_CENTERLINE_SPACING_MM = 9.0;
		public const double FOAM_POINTS_PER_INCH = 96.0;
		public const int REF_DOT_DELTA_X = -17;  // X offset of ref dot from FID scan
		public const int REF_DOT_DELTA_Y = -144; // Y offset of ref dot from FID scan
		public const int REF_POSITION_DOT_PIXELS_X = 128; // X pixel of reference spot in the scan
		public const int REF_POSITION_DOT_PIXELS_Y = 64; // Y pixel of reference spot in the scan
		//This value should never be changed:
		public const double FOAM_BACK_LINE_SILHOUETTE_LIMIT_INCHES = 1.75;

		/// <summary>
		/// Converts 1.5 inches to pixels using the FID spacing as the scale, then adds the
		/// reference dot row. Example: with a 90-pixel spacing, 1.5*25.4*90/9 = 381, plus 64 gives
		/// 445.
		/// </summary>
		public static int GetCompleteScanBackLineInPixels(double drawerFidSpacingPixels)
		{
			return (int) (1.5 * MM_PER_INCH *
			              drawerFidSpacingPixels / FID_CENTERLINE_SPACING_MM + REF_POSITION_DOT_PIXELS_Y);
		}
	}
}
