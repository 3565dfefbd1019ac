namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using ToolControlGUI;
	using ToolControlGUI.Shared.Images;

	using SColor = System.Drawing.Color;

	/// <summary>
	/// This VM will show corrected calibration strips in various widgets, each segment is shifted by 128 so that we can view a
	/// single strip pattern in a viewport and the edges all allign.  It serves as an alignment verification step.
	/// </summary>
	public class CalibrationStripCorrectedVM : AbstractImageOverlayVM
	{
		/// <summary>
		/// Builds one image that covers every corrected strip and draws each strip's view area in
		/// red.
		/// </summary>
		public CalibrationStripCorrectedVM(List<CalibrationStripCorrections> corrections, IDisplayManagerInfo info, string titleText = null) : base(titleText, info)
		{
			var corners = this.FindImageCorners(corrections);
			var ulc = corners.Item1;
			var lrc = corners.Item2;
			// The corners are inclusive, so when ulc and lrc are equal the size is 1x1, not 0x0.
			var res = new Size(lrc.X - ulc.X + 1, lrc.Y - ulc.Y + 1); // add one in computation in case ulc == lrc
			var imageData = CreateImageData(corrections, ulc, res);
			LoadImageSource(imageData, res);
		}

		private Tuple<Point, Point> FindImageCorners(List<CalibrationStripCorrections> corrections)
		{
			var upperLeft = corrections.Select(c => c.Rcp.FromCalibrationRawToMasterFinal(0, 0)).ToList();
			var upperRight = corrections.Select(c => c.Rcp.FromCalibrationRawToMasterFinal(c.Finder.Resolution.Width - 1, 0)).ToList();
			var lowerLeft = corrections.Select(c => c.Rcp.FromCalibrationRawToMasterFinal(0, c.Finder.Resolution.Height - 1)).ToList();
			var lowerRight = corrections.Select(c => c.Rcp.FromCalibrationRawToMasterFinal(c.Finder.Resolution.Width - 1, c.Finder.Resolution.Height - 1)).ToList();
			// Floor on the minimum and ceiling on the maximum, so no corner of any strip falls
			// outside the image.
			var ulc = new Point((int)Math.Floor(upperLeft.Union(lowerLeft).Min(p => p.X)), (int)Math.Floor(upperLeft.Union(upperRight).Min(p => p.Y)));
			var lrc = new Point((int)Math.Ceiling(upperRight.Union(lowerRight).Max(p => p.X)), (int)Math.Ceiling(lowerLeft.Union(lowerRight).Max(p => p.Y)));
			return new Tuple<Point, Point>(ulc, lrc);
		}

		private int[] CreateImageData(List<CalibrationStripCorrections> corrections, Point ulc, Size resolution)
		{
			// this algorithm assumes that the this virtual pattern will be at most 4 levels deep.  This is completely arbitray, and could
			// be removed later if we had a reason to create strips with more overlap.  That said the only way I can see this being a recurring event
			// is the creation of up to 3 or 4 strips with a lateral separation of 32 pixels, over 3 laser widths.

			// data for this approach is 8 bits per color, y column, y data, x column x data.  It could be highly improved via
			// bit mapping approaches
			int[] data = new int[resolution.Width * resolution.Height];

			var dataIndex = 0;
			// Pixels are stored row by row, so dataIndex moves along with the nested loops.
			for (int row = ulc.Y; row - ulc.Y < resolution.Height; row++)
			{
				for (int col = ulc.X; col - ulc.X < resolution.Width; col++, dataIndex++)
				{
					var overlappingPixelValues = corrections.Select(c => this.GetImageData(c, col, row)).Where(p => p != null).Select(p => p.Value).ToList();

					// Where strips overlap, their values are packed into separate byte lanes of
					// one int; more than four overlaps throws.
					switch (overlappingPixelValues.Count)
					{
						case 0:
							data[dataIndex] = 0;
							break;
						case 1:
							data[dataIndex] = overlappingPixelValues[0];
							break;
						case 2:
							data[dataIndex] = ((overlappingPixelValues[1] & 0xFFFF) | (overlappingPixelValues[0] & 0xFF00) << 8);
							break;
						case 3:
							data[dataIndex] = ((overlappingPixelValues[1] & 0xFF00) | (overlappingPixelValues[0] & 0xFF00) << 8) | ((overlappingPixelValues[2] & 0xFF00) >> 8);
							break;
						case 4:
							data[dataIndex] = ((overlappingPixelValues[2] & 0xFF00) | (overlappingPixelValues[1] & 0xFF00) << 8) | ((overlappingPixelValues[0] & 0xFF00) + (overlappingPixelValues[3] & 0xFF00) >> 9);
							break;
						default:
							throw new NotImplementedException("Expected 4 or less overlapping cameras");
					}
				}
			}

			foreach (var correction in corrections)
			{
				var adjustmentUlc = correction.Rcp.FromCalibrationRawToMasterFinalRounded(correction.ViewOrigin.X - correction.Finder.CalImage.Origin.X, correction.ViewOrigin.Y - correction.Finder.CalImage.Origin.Y);
				// The view rectangle is 1280 by 288 raw pixels, starting at the view origin
				// relative to the calibration image origin.
				var adjustmentLrc = correction.Rcp.FromCalibrationRawToMasterFinalRounded(correction.ViewOrigin.X - correction.Finder.CalImage.Origin.X + 1280, correction.ViewOrigin.Y - correction.Finder.CalImage.Origin.Y + 288);
				var adjustmentResolution = new Size(adjustmentLrc.X - adjustmentUlc.X, adjustmentLrc.Y - adjustmentUlc.Y);
				var adjustmentOrigin = new Point(adjustmentUlc.X - ulc.X, adjustmentUlc.Y - ulc.Y);
				data.AddRectangle(resolution, adjustmentOrigin, adjustmentResolution, SColor.Red, 4);
			}

			return data;
		}

		private int? GetImageData(CalibrationStripCorrections segment, int masterFinalX, int masterFinalY)
		{
			var point = segment.Rcp.FromMasterFinalToCalibrationRawRounded(masterFinalX, masterFinalY);
			// The strict > 0 tests leave out raw row 0 and column 0.
			if (point.X > 0 && point.X < segment.Finder.Resolution.Width && point.Y > 0 && point.Y < segment.Finder.Resolution.Height)
			{
				var index = point.X + point.Y * segment.Finder.Resolution.Width;
				return segment.Finder.ImageData[index];	
			}

			return null;			
		}
	}
}
