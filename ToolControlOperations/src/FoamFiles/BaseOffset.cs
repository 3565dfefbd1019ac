/*
 * Computes the whole-point shift that moves the centre of the upper-left hole onto the scan's
 * fixed reference spot. The reference spot's pixel position is converted to foam points, and the
 * hole's centre is corrected by fixed deltas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace ToolControlOperations.FoamFiles
{
	public class BaseOffset
	{
		public XY AbsoluteOffset { get; }

		public BaseOffset(double refX, double refY, double pixelsPerPoint)
		{
			// With pixelsPerPoint 2 and refX 50: 128 / 2 - (50 - 17) = 31; with refY 200: 64 / 2 -
			// (200 - 144) = -24.
			AbsoluteOffset = new XY(
				(int) Math.Round(FoamConstants.REF_POSITION_DOT_PIXELS_X / pixelsPerPoint - (refX + FoamConstants.REF_DOT_DELTA_X)),
				(int) Math.Round(FoamConstants.REF_POSITION_DOT_PIXELS_Y / pixelsPerPoint - (refY + FoamConstants.REF_DOT_DELTA_Y))
			);
		}

		public static Tuple<double, double> GetUpperLeftFidRefPointFromFoamItems(List<FoamFileItem> foamItems)
		{
			var FIDs = foamItems.Where(i => i.Type == FoamObjectTypes.Hole).ToList();
			if (FIDs.Count == 0)
			{
				throw new Exception("No holes listed in foam file");
			}

			// Any count other than six is only logged as a warning.
			if (FIDs.Count != 6)
			{
				Log.Write(Log.Type.Warning, $"Expected 6 holes, only found {FIDs.Count}.  Proceeding anyway.");
			}
			var leftMostTopMostFid = FIDs[0];
			// The smallest X + Y wins; on a tie the earlier hole is kept.
			foreach (var fid in FIDs)
			{
				if (fid.Silhouette.Ulc.X + fid.Silhouette.Ulc.Y < leftMostTopMostFid.Silhouette.Ulc.X + leftMostTopMostFid.Silhouette.Ulc.Y)
				{
					leftMostTopMostFid = fid;
				}
			}

			// The reference point is the centre of that hole's silhouette.
			return new Tuple<double, double>(
				leftMostTopMostFid.Silhouette.Ulc.X + (leftMostTopMostFid.Silhouette.Width / 2.0),
				leftMostTopMostFid.Silhouette.Ulc.Y + (leftMostTopMostFid.Silhouette.Height / 2.0));
		}

		public string LogInfo()
		{
			return $"{nameof(AbsoluteOffset)}: <{AbsoluteOffset.X}, {AbsoluteOffset.Y}>;";
		}
	}
}
