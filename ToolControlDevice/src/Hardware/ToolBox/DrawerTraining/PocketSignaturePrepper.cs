/*
 * Prepares the stored pocket signatures for a trained drawer. AssignCameraRegionIdNumbers numbers
 * the camera regions of tool items, and PrepareSignatures then looks up each tool item's pocket by
 * drawer and SNumber. For each pocket it either creates a blank signature, rewrites the camera
 * region IDs of the stored one, or replaces the stored one with a blank. IDs must be assigned
 * first, because every signature copies CameraRegionID from AssignedRegions. Non-tool items get -1
 * and no signature.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.AlignedFoamFileProcessorBGW;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{

    public static class PocketSignaturePrepper
    {
        /// <summary>
        /// Assigns CameraRegionID values only in the case where the item is a tool to be sent to the cameras for computer-vision check-in/checkout
        /// In other cases (boxes, slots, rigs, etc) all IDs are set to the default of -1
        /// </summary>
        public static void AssignCameraRegionIdNumbers(List<ProcessedFoamItem> processedFoamItems)
        {
            // One counter runs across all items, so IDs are unique in the list: a tool with 2
            // regions gets 1,2, a following box gets -1s, and a next tool with 3 regions gets
            // 3,4,5.
            int idcounter = 1;
            foreach (var item in processedFoamItems)
            {
                if (item.Item.IsToolType())
                {
                    foreach (var region in item.AssignedRegions)
                    {
                        region.AssignCameraRegionID(idcounter++);
                    }
                }
                else
                {
                    foreach (var region in item.AssignedRegions)
                    {
                        region.AssignCameraRegionID(-1);
                    }
                }
            }
        }

        public static void PrepareSignatures(int drawer, List<ProcessedFoamItem> processedFoamItems, bool preserveExistingSignatures, int deviceLocationId, DbConnection dbConnection)
        {
            var signaturesDb = new PocketSignaturesDb(dbConnection, deviceLocationId);
            var pocketsDb = new PocketsDb(dbConnection, false);

            // Non-tool items are skipped here, so they never get a pocket lookup or a signature.
            foreach (var item in processedFoamItems.Where(pfi => pfi.Item.IsToolType()))
            {
                // A missing pocket throws, but signatures for earlier items in this loop have
                // already been added or updated by then.
                var pocket = pocketsDb.GetByDrawerAndSNumber(drawer, item.Item.SNumber);
                if (pocket == null)
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.NoPocketSignatureForItem, ConditionLocations.PocketSignaturePrepper_PrepareSignatures, $"drawer: {drawer} snumber: {item.Item.SNumber}"));
                }

                var sig = signaturesDb.GetByPocketId(pocket.ID);
                if (sig == null)
                {
                    // A pocket with no stored signature gets a blank one, typed IncrementalTeachIn
                    // when preserving and FactoryDefault otherwise.
                    sig = CreateNewBlankPocketSignature(pocket.ID, item, preserveExistingSignatures? PocketTrainingTypes.IncrementalTeachIn : PocketTrainingTypes.FactoryDefault);
                    signaturesDb.Add(sig);
                }
                else
                {
                    if (preserveExistingSignatures)
                    {
                        // should have the same ROIs, but jam in any changed camera ids based on template geometry change
                        var ps = SignatureSerializer.DeserializeFromString(sig.Signature, sig.PocketID);

                        // Stored and new regions are paired by index, so the counts must match and
                        // the stored order must follow AssignedRegions.
                        if (ps.Regions.Count != item.AssignedRegions.Count)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.DetectedRegionCountChangedWithIncrementalMergeEnabled, ConditionLocations.PocketSignaturePrepper_MergeSignatures, null));
                        }

                        for (int i = 0; i < ps.Regions.Count; i++)
                        {
                            // Only CameraRegionID is overwritten; the stored color signatures and
                            // pixel counts are kept.
                            ps.Regions[i].CameraRegionID = item.AssignedRegions[i].CameraRegionID;
                        }

                        sig.Signature = SignatureSerializer.SerializeToString(ps);
                    }
                    else
                    {
                        // preserveExistingSignatures is false in this branch, so the replacement
                        // is always FactoryDefault.
                        sig = CreateNewBlankPocketSignature(pocket.ID, item, preserveExistingSignatures ? PocketTrainingTypes.IncrementalTeachIn : PocketTrainingTypes.FactoryDefault);
                    }

                    // Both branches write through Update, so the existing record is reused rather
                    // than a new one added.
                    signaturesDb.Update(sig);
                }

            }
        }

        /// <summary>
        /// Builds one RegionSignature per assigned region in the same order, with its pixel count
        /// taken from the silhouette and no stored color signatures, stamped with the current UTC
        /// time.
        /// </summary>
        private static WcfPocketSignature CreateNewBlankPocketSignature(int pocketId, ProcessedFoamItem toolItem, PocketTrainingTypes type)
        {
            var sig = new WcfPocketSignature() { TrainingType = type, TimeUpdated = DateTime.UtcNow, PocketID = pocketId };
            var ps = new PocketSignature()
            {
                Regions = new List<RegionSignature>(toolItem.AssignedRegions.Count)
            };

            foreach (var region in toolItem.AssignedRegions)
            {
                ps.Regions.Add(new RegionSignature()
                {
                    CameraNumber = region.CameraNumber,
                    CameraRegionID = region.CameraRegionID,
                    NumPixels = region.Silhouette.CountPixels(),
                    StoredSignatures = new List<ColorSignature>(),
                });
            }

            sig.Signature = SignatureSerializer.SerializeToString(ps);
            return sig;
        }
    }
}
