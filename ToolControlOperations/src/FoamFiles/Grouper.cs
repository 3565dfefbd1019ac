using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;

namespace ToolControlOperations.FoamFiles
{
	public static class Grouper
	{
		/// <summary>
		/// Puts groupable items into connected groups. Two items join when any of their pixels lie
		/// within groupingReach of each other in a square window, and joins pass along chains.
		/// Returns an empty list when no items are groupable.
		/// </summary>
		public static List<List<FoamFileItem>> CreateGroups(List<FoamFileItem> foamFileitems, int groupingReach)
		{
			try
			{
				var foamItems = foamFileitems.Where(fi => IsItemGroupable(fi)).ToList();
				var itemCount = foamItems.Count;
				if (itemCount == 0)
				{
					return new List<List<FoamFileItem>>();
				}

				// Compose the joinArray:
				var joinArray = new bool[itemCount, itemCount];
				var maxY = foamItems.Max((i) => i.Silhouette.Ulc.Y + i.Silhouette.Height - 1);
				var maxX = foamItems.Max((i) => i.Silhouette.Ulc.X + i.Silhouette.Width - 1);
				// A label grid covering the whole layout extent, holding 1-based item numbers with
				// 0 for empty. Silhouette coordinates are assumed not negative, or indexing goes
				// out of range.
				var siteArray = new int[(maxX + 1) * (maxY + 1)];
				var siteArrayX = maxX + 1;

				// Also remember the currently processed object
				var currentItem = 1;
				foreach (var item in foamItems)
				{
					var currentScanLine = item.Silhouette.Ulc.Y;
					foreach (var currentItemRun in item.Silhouette.RunCodes)
					{
						// Calculate the outer loop limits
						var scanLimit = Math.Max(0, currentScanLine - groupingReach);
						var scanLimitMax = Math.Min(maxY, currentScanLine + groupingReach);

						foreach (var strip in currentItemRun)
						{
							var stripXStart = item.Silhouette.Ulc.X + strip.Offset;
							// Calculate the inner loop limits
							var stripStart = Math.Max(0, stripXStart - groupingReach);
							var stripEnd = Math.Min(maxX, stripXStart + strip.Length - 1 + groupingReach);

							// Loop through the rows
							for (var scanLineNumber = scanLimit; scanLineNumber <= scanLimitMax; scanLineNumber++)
							{
								var idx1 = scanLineNumber * siteArrayX;
								for (var pixelOffset = stripStart; pixelOffset <= stripEnd; pixelOffset++)
								{
									// Get the site array entry
									var intersectionItem = siteArray[idx1 + pixelOffset];
									// Check for objects in the surroundings
									if (intersectionItem > 0 && intersectionItem != currentItem)
									{
										// An object is nearby - remember this fact
										joinArray[intersectionItem - 1, currentItem - 1] = true;
									}
								}
							}

							// Mark the site array with the number of the current item
							var offset = currentScanLine * siteArrayX + stripXStart;

							for (var length = strip.Length; length > 0; length--)
							{
								siteArray[offset++] = currentItem;
							}
						}

						currentScanLine++;
					}

					currentItem++;
				}


				// Compose the joingroups
				var strips = new List<XY>();
				for (var index1 = 0; index1 < itemCount; index1++)
				{
					for (var index2 = index1 + 1; index2 < itemCount; index2++)
					{
						if (joinArray[index1, index2])
							strips.Add(new XY(index1, index2));
					}
				}

				var stripCount = strips.Count;
				var groupArray = new int[itemCount];
				for (var itemIndex = 0; itemIndex < itemCount; itemIndex++)
					groupArray[itemIndex] = itemIndex;

				// Merges pairs in order by relabelling the higher index to the lower one, so each
				// group ends up labelled by its smallest member index.
				for (var stripIndex = 0; stripIndex < stripCount; stripIndex++)
				{
					var joinPair = strips[stripIndex];
					// We are processing join pairs in ascending sequence starting with lowest
					// order detected. This ensures that the lowest order of a group
					// remains unchanged. Therefore we need to process and adjust only
					// the higher ordered elements.

					// So first adjust the original array
					for (var itemIndex = joinPair.Y; itemIndex < itemCount; itemIndex++)
					{
						if (groupArray[itemIndex] == joinPair.Y)
							groupArray[itemIndex] = joinPair.X;
					}

					// Then adjust the rest of the pair list
					for (var index2 = stripIndex + 1; index2 < stripCount; index2++)
					{
						var tempPair = new XY(strips[index2].X, strips[index2].Y);
						if (tempPair.X == joinPair.Y)
							tempPair.X = joinPair.X;
						if (tempPair.Y == joinPair.Y)
							tempPair.Y = joinPair.X;
						if (tempPair.Y < tempPair.X)
						{
							// Make sure the lowest entry is in the X
							var temp = tempPair.X;
							tempPair.X = tempPair.Y;
							tempPair.Y = temp;
						}

						strips[index2] = tempPair;
					}
				}


				// Now adjust group indices to eliminate index gaps
				// Lowest order group must have index 0
				var maxIndex = 1;
				// Renumbers the labels into a compact range. Any gaps left over are cleared by
				// removing empty groups further down.
				for (var index1 = 1; index1 < itemCount - 1; index1++)
				{
					if (groupArray[index1] > maxIndex)
					{
						// This is the start of a group to be adjusted
						// First encode it in the groupArray arrays
						var orgGroupNumber = groupArray[index1];
						for (var itemIndex = index1 + 1; itemIndex < itemCount; itemIndex++)
						{
							if (groupArray[itemIndex] == orgGroupNumber)
								groupArray[itemIndex] = maxIndex;
						}

						groupArray[index1] = maxIndex;
						maxIndex++;
					}
					else if (groupArray[index1] == maxIndex)
						maxIndex++;
				}

				// Finally deal with the last element, which cannot form a real soup group
				if (groupArray[itemCount - 1] > maxIndex)
					groupArray[itemCount - 1] = maxIndex;

				// Now that the groupArray contains sequential integers, package items into their groups.
				var groups = new List<List<FoamFileItem>>(maxIndex + 1);
				for (int i = 0; i < maxIndex + 1; i++)
				{
					groups.Add(new List<FoamFileItem>());
				}

				for (var itemIndex = 0; itemIndex < itemCount; itemIndex++)
				{
					var groupIndex = groupArray[itemIndex];
					groups[groupIndex].Add(foamItems[itemIndex]);
				}

				// Eliminate all empty groups
				groups.RemoveAll(group => group.Count == 0);

				return groups;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw;
			}
		}

		public static string GetLogInfoGroupMembersBeforeTune(int currentGroupNumber, int totalGroupNumber, List<FoamFileItem> group)
		{
			var groupTuneLog = new StringBuilder($"Tuning group {currentGroupNumber}/{totalGroupNumber}.  Members:\n");
			foreach (var item in group)
			{
				// Tool items show "S-" and their number right-aligned in 6 characters, so names
				// line up in the log.
				groupTuneLog.AppendLine((item.IsToolType() ? "S-" + item.SNumber : string.Empty).PadLeft(6)
				                        + " " + item.PartNumber + " " + item.Description);
			}

			return groupTuneLog.ToString();
		}

		private static bool IsItemGroupable(FoamFileItem item)
		{
			switch (item.Type)
			{
				case FoamObjectTypes.Silhouette:
				case FoamObjectTypes.Pallet:
				case FoamObjectTypes.Notch:
				case FoamObjectTypes.Channel:
					return true;

				case FoamObjectTypes.Hole:
				case FoamObjectTypes.Error:
					return false;

				default:
					throw new NotImplementedException("Type " + item.Type + " not implemented");
			}
		}
	}
}
