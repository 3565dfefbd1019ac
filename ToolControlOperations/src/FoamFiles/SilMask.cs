using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Common;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// The silhouettes of one group of foam items drawn into their common window, used to find
	/// where the group really lies in the drawer image.
	/// </summary>
	public class SilMask : AbstractImageArray
	{
		/// <summary>
		/// How far, in foam points, the group is searched for in each direction.
		/// </summary>
		private const int SEARCH_REACH = 16;

		private readonly bool[] mMask;

		public Rectangle Window { get; }

		public SilMask(List<FoamFileItem> group)
			: this(group, GetWindow(group))
		{
		}

		private SilMask(List<FoamFileItem> group, Rectangle window)
			: base(window.Width, window.Height)
		{
			Window = window;
			mMask = new bool[Width * Height];
			foreach (var item in group)
			{
				var sil = item.Silhouette;
				for (var row = 0; row < sil.RunCodes.Count; row++)
				{
					var index = (sil.Ulc.Y - window.Y + row) * Width + sil.Ulc.X - window.X;
					foreach (var strip in sil.RunCodes[row])
					{
						for (var i = 0; i < strip.Length; i++)
						{
							mMask[index + strip.Offset + i] = true;
						}
					}
				}
			}
		}

		private static Rectangle GetWindow(List<FoamFileItem> group)
		{
			var left = group.Min(i => i.Silhouette.Ulc.X);
			var top = group.Min(i => i.Silhouette.Ulc.Y);
			var right = group.Max(i => i.Silhouette.Ulc.X + i.Silhouette.Width);
			var bottom = group.Max(i => i.Silhouette.Ulc.Y + i.Silhouette.Height);
			return new Rectangle(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Scores the image round the window against the foam color and returns the shift, up to
		/// SEARCH_REACH each way, at which the mask's pixels differ most from the foam around them.
		/// Throws when no shift shows the cut-outs brighter in score than the foam, or when the
		/// worker is cancelled. The score image is written to the drawer's diagnostics folder.
		/// </summary>
		public XY AlignSilMaskToImage(ImageHci image, PixelHCI foamPixel, BackgroundWorker worker, int groupNumber, int drawerNumber)
		{
			var scores = new ToolScoreImage(image, Window, SEARCH_REACH, foamPixel);
			SaveDiagnostics(scores, groupNumber, drawerNumber);

			var inside = new List<int>();
			var outside = new List<int>();
			for (var y = 0; y < Height; y++)
			{
				for (var x = 0; x < Width; x++)
				{
					// Index into the score image for a zero shift.
					var scoreIndex = (y + SEARCH_REACH) * scores.Width + x + SEARCH_REACH;
					(mMask[y * Width + x] ? inside : outside).Add(scoreIndex);
				}
			}

			var best = new XY(0, 0);
			var bestContrast = double.MinValue;
			for (var dy = -SEARCH_REACH; dy <= SEARCH_REACH; dy++)
			{
				if (worker != null && worker.CancellationPending)
				{
					throw new OperationCanceledException();
				}
				for (var dx = -SEARCH_REACH; dx <= SEARCH_REACH; dx++)
				{
					var shift = dy * scores.Width + dx;
					var contrast = inside.Average(i => scores.ScoreArray[i + shift]);
					if (outside.Count > 0)
					{
						contrast -= outside.Average(i => scores.ScoreArray[i + shift]);
					}
					if (contrast > bestContrast)
					{
						bestContrast = contrast;
						best = new XY(dx, dy);
					}
				}
			}

			if (bestContrast <= 0)
			{
				throw new Exception($"Group {groupNumber} not found in the image: best contrast {bestContrast:0.0}");
			}
			return best;
		}

		private static void SaveDiagnostics(ToolScoreImage scores, int groupNumber, int drawerNumber)
		{
			try
			{
				var locator = new FileTypesLocator(new WcfFileTransferRequest
				{
					Type = FileTypes.DrawerTrainingDiagnostics,
					TypeIndex = drawerNumber,
					FileName = $"Group{groupNumber}_Scores.bmp"
				}, null, false);
				locator.CreateDirectoryIfDoesNotExist();
				scores.SaveAsBitmap(locator.FullPath);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
	}
}
