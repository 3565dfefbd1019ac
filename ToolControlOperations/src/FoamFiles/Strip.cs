namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// One run of filled pixels in a silhouette row: Offset is counted from the left edge of the
	/// silhouette window and Length is the number of pixels.
	/// </summary>
	public struct Strip
	{
		public int Offset { get; set; }
		public int Length { get; set; }

		public Strip(int offset, int length)
		{
			Offset = offset;
			Length = length;
		}
	}
}
