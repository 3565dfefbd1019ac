/*
 * Runs the alignment of a parsed foam file to a drawer image on a background worker thread. It
 * first clears this drawer's diagnostics directory and shifts every foam item by a base offset
 * taken from the upper-left hole. Next it trims the items and scales the drawer image into foam
 * coordinates. Nearby items are then grouped, and each group's mask is aligned to the image, with
 * the resulting shift applied to every member. Progress text goes through ReportProgress,
 * cancellation is checked after each group, and all log text collects in one buffer that is
 * written once at the end.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// Keeps the designer from treating this BackgroundWorker subclass as a designable component.
	/// </summary>
	[DesignerCategory("Code")]
	public class Aligner : BackgroundWorker
	{
		private readonly Image mDrawerImage;
		/// <summary>
		/// Converted once from pixels per FID through SilStretcher, and then used for the base
		/// offset and, times the extra factor, for image scaling.
		/// </summary>
		private readonly double mDrawerImagePixelsPerFoamPoint;
		private readonly double mAdditionalDrawerImageScaleFactor;
		private readonly ParsedFoamFile mParsedFoamItems;
		private readonly int mGroupingReach;
		private readonly int mDrawerNumber;
		private readonly Stopwatch mStopWatch = new Stopwatch();
		/// <summary>
		/// Collects the log text for a run; OnDoWork writes it to the log in its finally block.
		/// </summary>
		private readonly StringBuilder mLog = new StringBuilder();

		public Aligner(ParsedFoamFile foamItems, Image drawerImage, double drawerImagePixelsPerFid,
			int drawerNumber, int groupingReach = 15, double additionalDrawerImageScaleFactor = 1)
		{
			// Both flags are required: without them CancelAsync and ReportProgress throw
			// InvalidOperationException.
			WorkerSupportsCancellation = true;
			WorkerReportsProgress = true;
			mDrawerImage = drawerImage;
			mDrawerNumber = drawerNumber;
			mDrawerImagePixelsPerFoamPoint = SilStretcher.GetPixelsPerFoamPoint(drawerImagePixelsPerFid);
			mAdditionalDrawerImageScaleFactor = additionalDrawerImageScaleFactor;
			mParsedFoamItems = foamItems;
			mGroupingReach = groupingReach;
		}

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			try
			{
				// The request carries an empty file name; it is built here only to resolve the
				// diagnostics directory for this drawer number.
				var fileType = new FileTypesLocator(new WcfFileTransferRequest
					{
						Type = FileTypes.DrawerTrainingDiagnostics,
						TypeIndex = mDrawerNumber,
						FileName = string.Empty
					}, null, false);
				var drawerStackDiagnosticsDir = fileType.Directory;
				if (Directory.Exists(drawerStackDiagnosticsDir))
				{
					mLog.AppendLine("Clearing diagnostics directory " + drawerStackDiagnosticsDir);

					//clear any drawer diagnostic outputs from this drawer, leave from other drawers, just in case we ever want to go back and look at them.
					var logOutputsFound = new DirectoryInfo(drawerStackDiagnosticsDir).GetFiles();
					// Only files directly in the directory are deleted; subdirectories are left in
					// place.
					foreach (var logOutputFound in logOutputsFound)
					{
						logOutputFound.Delete();
					}
				}

				mLog.AppendLine($"Aligning foam with image.  {nameof(mDrawerImagePixelsPerFoamPoint)}: {mDrawerImagePixelsPerFoamPoint:0.00}; {nameof(mGroupingReach)}: {mGroupingReach}; {nameof(mAdditionalDrawerImageScaleFactor)}: {mAdditionalDrawerImageScaleFactor: 0.00};");

				//perform alignment of the foam objects to the drawer image based on FID tolerance holes
				var refPoint = BaseOffset.GetUpperLeftFidRefPointFromFoamItems(mParsedFoamItems.FoamItems);
				var baseOffset = new BaseOffset(refPoint.Item1, refPoint.Item2, mDrawerImagePixelsPerFoamPoint);
				mLog.AppendLine(baseOffset.LogInfo());
				foreach (var item in mParsedFoamItems.FoamItems)
				{
					// Every item, holes included, is shifted before trimming and grouping, so
					// later steps work in image-aligned foam coordinates.
					item.Silhouette.ApplyAdjustment(baseOffset.AbsoluteOffset);
				}

				SilTrimmer.TrimFoamItemsInBackOfDrawer(mParsedFoamItems.FoamItems, 0);
				// Marks pixel data stale because the silhouettes have just been moved and trimmed.
				mParsedFoamItems.InvalidatePixels();
				ReportProgress(0, GUIStrings.Waiting + ": " + GUIStrings.ArchiveImage);

				// The image is scaled by the combined factor; with 2.0 pixels per point and a
				// factor of 1, a 1000 x 800 image becomes 500 x 400.
				var drawerImageScale = mDrawerImagePixelsPerFoamPoint * mAdditionalDrawerImageScaleFactor;
				var imageOrFoamMask = GetHciImageInFoamCoordinates(mDrawerImage, drawerImageScale);
				mLog.AppendLine($"Scaled drawer image dimensions {imageOrFoamMask.Width} x {imageOrFoamMask.Height}");
#pragma warning disable IDE1006 // Naming Styles
				// These coverage limits are only written to the log.
				var xLimit = mParsedFoamItems.FoamItems.Max(fi => fi.Silhouette.Ulc.X + fi.Silhouette.Width) - 1;
				var yLimit = mParsedFoamItems.FoamItems.Max(fi => fi.Silhouette.Ulc.Y + fi.Silhouette.Height) - 1;
				var xMin = mParsedFoamItems.FoamItems.Min(fi => fi.Silhouette.Ulc.X);
				var yMin = mParsedFoamItems.FoamItems.Min(fi => fi.Silhouette.Ulc.Y);
#pragma warning restore IDE1006
				mLog.AppendLine(
					$"Foam item coverage limits X: {xMin} - {xLimit};  Y: {yMin} - {yLimit}");

				var foamMask = imageOrFoamMask;
				// The sampled pixel is passed to every group's alignment; if it is invalid, the
				// whole run fails with DrawerAlignmentFailed before any group is tuned.
				var darkestCenteredPixel = foamMask.GetAverageScorePixel(0.625, 0.125, mLog);
				if (!darkestCenteredPixel.IsValid)
				{
					throw new ToolControlException(new ConditionInfo(ConditionCodes.DrawerAlignmentFailed, ConditionLocations.FoamLocatorPixelSample, null), null);
				}

				//Group by foam item proximity:
				ReportProgress(0, GUIStrings.Grouping + ": " + GUIStrings.ROIs);

				// Grouper leaves out holes and error items, so an empty result simply skips the
				// loop.
				var curFoamGroups = Grouper.CreateGroups(mParsedFoamItems.FoamItems, mGroupingReach);
				var count = 1;
				var foamGroupTotal = curFoamGroups.Count;
				mLog.AppendLine($"Processing {foamGroupTotal} groups");

				//Iterate through each soup group, locating it precisely in the DrawerImage:
				foreach (var foamGroup in curFoamGroups)
				{
					mStopWatch.Restart();
					mLog.Append(Grouper.GetLogInfoGroupMembersBeforeTune(count, foamGroupTotal, foamGroup));
					// Set up a progress message:
					ReportProgress(0, GUIStrings.Locating + " " + GUIStrings.Group + " " + count + " - " + foamGroupTotal + ".");
					var mask = new SilMask(foamGroup);
					mLog.AppendLine($"mask initial window scaled: <{mask.Window.X}, {mask.Window.Y}> ({mask.Width} x {mask.Height}) raw window: <{(int) (mask.Window.X * drawerImageScale)}, {(int) (mask.Window.Y * drawerImageScale)}> ({(int) (mask.Width * drawerImageScale)} x {(int) (mask.Height * drawerImageScale)})");

					XY silhouetteAdjustment;
					try
					{
						// Any failure here is rethrown as a FoamAlignmentException carrying a
						// scaled copy of the drawer image, the foam file, the mask window and the
						// failing group.
						silhouetteAdjustment = mask.AlignSilMaskToImage(imageOrFoamMask, darkestCenteredPixel, this, count, mDrawerNumber);
					}
					catch (Exception)
					{
						throw new FoamAlignmentException(GetImageInFoamCoordinates(mDrawerImage, drawerImageScale), mParsedFoamItems, mask.Window, foamGroup);
					}

					// Cancellation is only seen between groups, so shifts already applied to
					// earlier groups remain in place.
					if (CancellationPending)
					{
						mLog.AppendLine("Process cancelled");
						e.Cancel = true;
						return;
					}

					mStopWatch.Stop();
					mLog.AppendLine($"Adjustment <{silhouetteAdjustment.X}, {silhouetteAdjustment.Y}> took {mStopWatch.ElapsedMilliseconds} mSec");
					mLog.AppendLine(string.Empty);

					// Adjust the silhouettes of all members of the current group

					foreach (var foamItem in foamGroup)
					{
						foamItem.Silhouette.ApplyAdjustment(silhouetteAdjustment);
					}

					// Advance to the next soup group
					count++;
				}

				//trim any overhang in case it got adjusted past the limit.
				SilTrimmer.TrimFoamItemsInBackOfDrawer(mParsedFoamItems.FoamItems, 168);
			}
			catch (ToolControlException)
			{
				// These are rethrown unchanged. Any other exception is wrapped as an
				// UnhandledException condition holding only its message.
				throw;
			}
			catch (FoamAlignmentException ex)
			{
				// The catch order matters: ToolControlException and FoamAlignmentException pass
				// through unchanged, and only other exceptions reach the general block that wraps
				// them.
				mLog.AppendLine("Failed to align group");
				throw ex; //this is where we're going to get the foam group failure
			}
			catch (Exception ex)
			{
				mLog.AppendLine(ex.ToString());
				throw new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.ClientWcfShowMessage, ex.Message), null);
			}
			finally
			{
				mStopWatch.Stop();
				// Runs on success, cancellation and failure, so the log is always written.
				Log.Write(mLog.ToString());
			}
		}

		// This maps the original scan image onto the foam coordinates, then returns it as an HCI image.
		private ImageHci GetHciImageInFoamCoordinates(Image originalBitmap, double imagePixelsPerFoamPoint)
		{
			// Both dimensions are divided by pixels per point and rounded; for example a height of
			// 801 at 2.0 gives 400.
			var scaledH = (int) Math.Round(originalBitmap.Height / imagePixelsPerFoamPoint);
			var scaledW = (int) Math.Round(originalBitmap.Width / imagePixelsPerFoamPoint);
			// The dimensions come from the parameter and the pixels from mDrawerImage; both
			// callers pass mDrawerImage.
			using (var img = new Bitmap(mDrawerImage, scaledW, scaledH))
				return new ImageHci(img);
		}

		private Bitmap GetImageInFoamCoordinates(Image originalBitmap, double imagePixelsPerFoamPoint)
		{
			var scaledH = (int) Math.Round(originalBitmap.Height / imagePixelsPerFoamPoint);
			var scaledW = (int) Math.Round(originalBitmap.Width / imagePixelsPerFoamPoint);

			// The caller receives a new bitmap; here it ends up in the FoamAlignmentException.
			return new Bitmap(mDrawerImage, scaledW, scaledH);
		}
	}
}
