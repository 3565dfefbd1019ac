namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// A mutable integer point or offset, in foam points unless stated otherwise.
	/// </summary>
	public class XY
	{
		public int X { get; set; }
		public int Y { get; set; }

		public XY(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
