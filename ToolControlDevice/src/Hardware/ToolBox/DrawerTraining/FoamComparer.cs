/*
 * Sorts foam-file items into added, unchanged and removed groups, and checks a foam file's tool
 * items against the pockets stored in the database for one drawer. Both methods look only at items
 * for which IsToolType() is true. CompareFoamItemListsToolTypes pairs each new item with the first
 * unclaimed matching old item and returns the three groups in a FoamCompareResults.
 * CompareFoamItemListToDrawerPockets matches items to pockets by S number, then part number, and
 * returns false at the first mismatch.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Tools;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public static class FoamComparer
    {
        /// <summary>
        /// RemovedItems is null, not empty, when no old list was given, so readers of these lists
        /// must allow for null.
        /// </summary>
        public class FoamCompareResults
        {
            public List<FoamFileItem> AddedItems;
            public List<FoamFileItem> RemovedItems;
            public List<FoamFileItem> SameItems;

            public string LogInfo()
            {
                // Null lists count as 0, so this works for the null RemovedItems case, e.g.
                // "FoamCompareResults: 3 AddedItems, 5 SameItems, 0 RemovedItems".
                return $"{nameof(FoamCompareResults)}: {AddedItems?.Count ?? 0} {nameof(AddedItems)}, {SameItems?.Count ?? 0} {nameof(SameItems)}, {RemovedItems?.Count ?? 0} {nameof(RemovedItems)}";
            }
        }

        public static FoamCompareResults CompareFoamItemListsToolTypes(List<FoamFileItem> newFoamItems, List<FoamFileItem> oldFoamItems)
        {
            FoamCompareResults result = new FoamCompareResults();
            result.AddedItems = new List<FoamFileItem>();
            result.SameItems = new List<FoamFileItem>();

            // With no old list every new tool item counts as added and RemovedItems stays null, so
            // callers see null instead of an empty list.
            if (oldFoamItems == null)
            {
                result.RemovedItems = null;
                result.AddedItems = newFoamItems.Where(fi => fi.IsToolType()).ToList();
            }
            else
            {
                // ToList makes new lists, so removing matched entries from oldFoamItems2 below
                // leaves the caller's list untouched.
                var newFoamItems2 = newFoamItems.Where(fi => fi.IsToolType()).ToList();
                var oldFoamItems2 = oldFoamItems.Where(fi => fi.IsToolType()).ToList();

                foreach (var newItem in newFoamItems2)
                {
                    // Each old item can be claimed only once: two matching new items against one
                    // old item give one SameItems entry and one AddedItems entry.
                    var matchingOldItem = oldFoamItems2.FirstOrDefault(old => newItem.IsMatch(old));
                    if (matchingOldItem != null)
                    {
                        result.SameItems.Add(newItem);
                        // Removing the claimed item stops it from matching again; whatever is left
                        // after the loop becomes RemovedItems.
                        oldFoamItems2.Remove(matchingOldItem);
                    }
                    else
                    {
                        result.AddedItems.Add(newItem);
                    }
                }

                result.RemovedItems = oldFoamItems2;
            }

            return result;
        }

        //the user is technically allowed to freely changed the foam file item (e.g. change tool shape without changing s/p numbers), but in practice there's not really a reason you should, so we'll block it for now.
        // If you would like you can update this class to show a register for differences.  Just remember to fully replace the foam file data for the modified pockets.
        //this class is for testing during developmet
        public static bool CompareFoamItemListToDrawerPockets(List<FoamFileItem> foamItems, int drawerNumber, DbConnection dbConnection)
        {
            var foamToolItems = foamItems.Where(fi => fi.IsToolType()).ToList();
            // This list is consumed as pockets are matched, so any pockets left at the end exist
            // only in the database.
            var dbPockets = new PocketsDb(dbConnection, false).GetForDrawer(drawerNumber);

            foreach (var foamItem in foamToolItems)
            {
                // Pockets are found by S number alone, and the part number is then checked. A
                // second foam item with an already-consumed S number finds no pocket and fails.
                var correspondingPocket = dbPockets.FirstOrDefault(old => old.FoamFileSNumber == foamItem.SNumber);
                if(correspondingPocket != null)
                {
                    if (correspondingPocket.FoamFilePartNumber != foamItem.PartNumber)
                    {
                        Common.Log.Write(Common.Log.Type.WARN, "Database foam file part number " + correspondingPocket.FoamFilePartNumber + " does not match foam item:\n " + foamItem.LogInfo());
                        return false;
                    }
                    else
                    {
                        dbPockets.Remove(correspondingPocket);
                    }
                }
                else
                {
                    Common.Log.Write(Common.Log.Type.WARN, ("There was no matching database pocket for foam item:\n " + foamItem.LogInfo()));
                    return false;
                }
            }
            // Reached only if every foam tool item matched; any leftover pocket means the database
            // has more pockets than the foam file.
            if (dbPockets.Count > 0)
            {
                Common.Log.Write(Common.Log.Type.WARN, "Database pockets did not have match in provided foam items: \n " + string.Join("\n", dbPockets.Select(ep => ep.LogInfo())));
                return false;
            }
            else
            {
#pragma warning disable 162
                Common.Log.Write("Database pockets matched provided foam items");
                return true;
#pragma warning restore 162
            }
        }
    }
}
