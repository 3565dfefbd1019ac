namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// This factory produces the canvas offsets for the 5 canvases to create a uniform set of calibration strips that
	/// can be aligned against a straight edge.  They assume the calibration corrections are RCP and rotation correction
	/// has been performed.
	/// </summary>
	public static class CalibrationStripCanvasOffsetsGenerator
	{
		/// <summary>
		/// Returns one x offset per correction, each rounded to an even number of pixels.
		/// </summary>
		public static List<int> GetCanvasOffsets(IEnumerable<CalibrationStripRcpCorrected> corrections, int leftPositionStripCenterInRawSpace, double fidSpacingInRawSpace)
		{
			// the goal is to find a point that represents the group of 5 [24] dots [44][34][24][14][04] laid out adjacent from left to right
			// where [24] is the leftmost dot and [04] is an invisible dot that sits just above the [4] marker on the y column.
			// this point will be in master space and is referenced from the calibration container width is 1280.  To implement this translate origins
			// start with the leftmost dot which is displaced by half the fid width in visible space to the left of the left strip center point in raw space.
			double xShiftToLeftmostDot = -fidSpacingInRawSpace / 2;
			// Only the first correction anchors the leftmost dot; every strip's offset is measured
			// from that same point.
			var leftDotLocationInMasterSpace = corrections.First().FromViewRawToMasterFinal(leftPositionStripCenterInRawSpace + xShiftToLeftmostDot, 0).X;

			// now we estimate x centers assuming an exactly 72th of an inch center to center distance between each dot, which is for now the case.
			// at this point the x offset for each segment is to the predicted center of dot [44]
			// we round the answer to the nearest device pixel.
			// this method does not translate x-values into pixel buffer coordinates as we do not have that knowledge in this class
			return corrections.Select(c => c.FromViewRawToMasterFinal(640, 0).X) // start with the center of the 1280 wide segment in visible space
				.Select(x => x - 576)                                          // rebase origin to the beginning of the full constructed offset background
				.Select(x => x - leftDotLocationInMasterSpace)	               // rebase origin to the leftmost dot
				.Select(x => x + (4 * 32))                                     // now move all offsets to the right by four cells so that the leftmost dot is for self rare case [24]
				.Select(x => 2 * (int)Math.Round(x / 2))
				.ToList();
		}
	}
}
