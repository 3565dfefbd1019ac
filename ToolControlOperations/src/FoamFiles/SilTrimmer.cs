/*
 * Cuts silhouettes at a back line given as a foam-point row: rows of an item above that line are
 * removed, and an item lying wholly above it is emptied. If any emptied item is a tool type, the
 * method throws a ToolControlException listing every such tool. Otherwise the emptied non-tool
 * items are removed from the caller's list, and partially trimmed items stay in it.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlOperations.FoamFiles
{
    public class SilTrimmer
    {
        public static bool TrimItemBehindFoamPointDepth(FoamFileItem foamItem, int trimLineFoampoints)
        {
            var shift = trimLineFoampoints - foamItem.Silhouette.Ulc.Y;
            if (shift > 0 )
            {
                if (shift < foamItem.Silhouette.Height)
                {
                    Common.Log.Write($"Removing {shift} from silhouette {foamItem.PartNumber}: S-{foamItem.SNumber}, line {foamItem.LineNumber}");
                    foamItem.Silhouette.Ulc.Y += shift;
                    foamItem.Silhouette.Height -= shift;
                    foamItem.Silhouette.RunCodes.RemoveRange(0, shift);
                }
                else
                {
                    foamItem.Silhouette.Height = 0;
                    foamItem.Silhouette.RunCodes.Clear();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every item is trimmed before the tool check, so items stay modified even when the
        /// exception is thrown. Removals happen after the loop over foamItems, so the list is not
        /// changed while it is being enumerated.
        /// </summary>
        public static void TrimFoamItemsInBackOfDrawer(List<FoamFileItem> foamItems, int backLineFoamPoints)
        {
            var trimmedToolItems = new List<FoamFileItem>();
            foreach (var foamItem in foamItems)
            {
                if (TrimItemBehindFoamPointDepth(foamItem, backLineFoamPoints))
                {
                    trimmedToolItems.Add(foamItem);
                }
            }
            var removedToolTypes = trimmedToolItems.Where(ci => ci.IsToolType()).ToList();
            if (removedToolTypes.Count > 0)
            {
                var info = new ConditionInfo(ConditionCodes.FoamFileError, ConditionLocations.InvalidOutOfWindowToolInDrawerFoamFile, string.Join("\n", removedToolTypes.Select(
                    i => string.Format("{0}: S-{1}, line {2}", i.PartNumber, i.SNumber, i.LineNumber))));
                throw new ToolControlException(info, null);
            }
            foreach (var foamItem in trimmedToolItems.Where(ci => !ci.IsToolType()))
            {
                foamItems.Remove(foamItem);
            }
        }
    }

}
