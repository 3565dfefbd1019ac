using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// A foam file as read by FoamFileParser: its header and its items, which can be drawn as a
	/// picture of the foam (one pixel per foam point).
	/// </summary>
	public class ParsedFoamFile : AbstractImageArray
	{
		private int[] mPixels;

		public FoamFileInfo HeaderInfo { get; set; }
		public List<FoamFileItem> FoamItems { get; set; } = new List<FoamFileItem>();

		public Color FoamColor { get; set; } = Color.Black;
		public Color BackingColor { get; set; } = Color.Yellow;
		public Color SilhouetteColor { get; set; } = Color.White;

		/// <summary>
		/// False draws each tool in a color of its own, taken from its S number.
		/// </summary>
		public bool PaintAllToolsSame { get; set; }

		public ParsedFoamFile()
			: base(0, 0)
		{
		}

		/// <summary>
		/// The extent of the drawable items, from the origin to the furthest right edge.
		/// </summary>
		public override int Width => DrawableItems().Select(i => i.Silhouette.Ulc.X + i.Silhouette.Width).DefaultIfEmpty(0).Max();

		public override int Height => DrawableItems().Select(i => i.Silhouette.Ulc.Y + i.Silhouette.Height).DefaultIfEmpty(0).Max();

		private IEnumerable<FoamFileItem> DrawableItems()
		{
			return FoamItems.Where(i => i.Silhouette?.Ulc != null && i.Silhouette.RunCodes != null);
		}

		/// <summary>
		/// Drops the drawn picture, so the next one shows moved or trimmed silhouettes.
		/// </summary>
		public void InvalidatePixels()
		{
			mPixels = null;
		}

		/// <summary>
		/// Foam everywhere, the backing where non-tool items are cut out, and tools in the
		/// silhouette color, their own color, or their ArbgPaintOverride. Later items paint over
		/// earlier ones; pixels left of or above the origin are not drawn.
		/// </summary>
		protected override int[] GetArgbPixels()
		{
			if (mPixels != null) return mPixels;

			var width = Width;
			var height = Height;
			var pixels = Enumerable.Repeat(FoamColor.ToArgb(), width * height).ToArray();
			foreach (var item in DrawableItems())
			{
				int color;
				if (item.ArbgPaintOverride.HasValue)
					color = item.ArbgPaintOverride.Value;
				else if (!item.IsToolType())
					color = BackingColor.ToArgb();
				else if (PaintAllToolsSame)
					color = SilhouetteColor.ToArgb();
				else
					// Spreads neighbouring S numbers over distinct, fairly light colors.
					color = unchecked((int) 0xFF404040 | (int) ((uint) item.SNumber * 2654435761u & 0xBFBFBF));

				var sil = item.Silhouette;
				for (var row = 0; row < sil.RunCodes.Count; row++)
				{
					var y = sil.Ulc.Y + row;
					if (y < 0 || y >= height) continue;
					foreach (var strip in sil.RunCodes[row])
					{
						for (var x = Math.Max(0, sil.Ulc.X + strip.Offset); x < Math.Min(width, sil.Ulc.X + strip.Offset + strip.Length); x++)
						{
							pixels[y * width + x] = color;
						}
					}
				}
			}

			mPixels = pixels;
			return pixels;
		}

		/// <summary>
		/// Item count by type and the number of items with a problem.
		/// </summary>
		public string GetSummaryString()
		{
			return $"Foam items: {FoamItems.Count} ("
			       + string.Join(", ", FoamItems.GroupBy(i => i.Type).Select(g => $"{g.Key}: {g.Count()}"))
			       + $"); with conditions: {FoamItems.Count(i => i.Condition != null)}";
		}

		/// <summary>
		/// Checks the items against each other and gives the first problem found to each item that
		/// parsed cleanly: a tool without description, an S number used twice, a parent that is
		/// not a pallet, a child outside its pallet, a tool lying in a pallet it is not a child of,
		/// and a pallet with no children.
		/// </summary>
		public void Validate()
		{
			var tools = FoamItems.Where(i => i.Condition == null && i.IsToolType()).ToList();
			var pallets = tools.Where(i => i.Type == FoamObjectTypes.Pallet).ToList();

			foreach (var tool in tools)
			{
				if (string.IsNullOrWhiteSpace(tool.Description))
				{
					tool.AssignCondition(FoamFileParseConditionTypes.NoDescription, tool.LineNumber, $"S-{tool.SNumber}");
				}
				else if (tools.Count(t => t.SNumber == tool.SNumber) > 1)
				{
					tool.AssignCondition(FoamFileParseConditionTypes.DuplicatePositionCode, tool.LineNumber, $"S-{tool.SNumber}");
				}
				else if (tool.ParentSNumber.HasValue)
				{
					var parent = pallets.FirstOrDefault(p => p.SNumber == tool.ParentSNumber.Value);
					if (parent == null)
					{
						tool.AssignCondition(FoamFileParseConditionTypes.ParentIdNotAPallet, tool.LineNumber, $"S-{tool.ParentSNumber.Value}");
					}
					else if (!IsInside(tool, parent))
					{
						tool.AssignCondition(FoamFileParseConditionTypes.ChildOutsidePallet, tool.LineNumber, $"S-{parent.SNumber}");
					}
				}
				else if (tool.Type != FoamObjectTypes.Pallet)
				{
					var pallet = pallets.FirstOrDefault(p => IsInside(tool, p));
					if (pallet != null)
					{
						tool.AssignCondition(FoamFileParseConditionTypes.InsidePalletButNotChild, tool.LineNumber, $"S-{pallet.SNumber}");
					}
				}
			}

			foreach (var pallet in pallets.Where(p => p.Condition == null))
			{
				if (!tools.Any(t => t.ParentSNumber == pallet.SNumber))
				{
					pallet.AssignCondition(FoamFileParseConditionTypes.PalletContainsNoChildren, pallet.LineNumber, $"S-{pallet.SNumber}");
				}
			}
		}

		private static bool IsInside(FoamFileItem item, FoamFileItem container)
		{
			var inner = item.Silhouette;
			var outer = container.Silhouette;
			return inner.Ulc.X >= outer.Ulc.X && inner.Ulc.Y >= outer.Ulc.Y
			       && inner.Ulc.X + inner.Width <= outer.Ulc.X + outer.Width
			       && inner.Ulc.Y + inner.Height <= outer.Ulc.Y + outer.Height;
		}
	}
}
