using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;


namespace ToolControlDatabase.UpdateManagers
{
   /// <summary>
   /// Handles setting a drawer from an imported FoamFile.
   /// </summary>
   public partial class DeviceDrawerTrainingUpdater : IDbUpdateManager
   {
      /// <summary>
      /// Each entry pairs an item from the file with the id of the tool already in it, or -1 when a
      /// new tool must be created for the pocket.
      /// </summary>
      private readonly List<(FoamFileItem item, int toolId)> mAddedOrUpdatedItems;
      /// <summary>
      /// A null list means "clear the whole drawer" rather than "remove nothing"; an empty list
      /// removes no pockets.
      /// </summary>
      private readonly List<FoamFileItem> mRemovedItems;
      private readonly int mDrawerNumber;
      private readonly int mDeviceLocationId;

      private readonly bool mInvalidateDrawerSignatures;
      private readonly IUserDefinedFieldCacheProvider mUdfCache;

      /// <summary>
      /// Prepare to update a drawer from an imported FoamFile.
      /// Tracking isn't available from this because the transaction should be managed outside of this to combine
      /// multiple updaters into one transaction, or else DeviceProfileSetUpdater should be expanded to process one FoamFile at a time.
      /// </summary>
      public DeviceDrawerTrainingUpdater(List<(FoamFileItem item, int toolId)> addedOrUpdatedItems, List<FoamFileItem> removedItems, int drawerNumber,
         int deviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool invalidateDrawerSignatures = false)
      {
         mAddedOrUpdatedItems = addedOrUpdatedItems;
         mRemovedItems = removedItems;
         mDrawerNumber = drawerNumber;
         mDeviceLocationId = deviceLocationId;

         ToolUpdatesNeeded = new List<WcfToolChangeUpdate>();
         OrphanedTools = new List<WcfTool>();
         mInvalidateDrawerSignatures = invalidateDrawerSignatures;
         mUdfCache = udfCache;
      }

      /// <summary>
      /// ToolChangeUpdates that should be applied and distributed to devices. Will need to be applied during a transaction so that removed tools and strays are handled. -1 for new tools.
      /// </summary>
      public List<WcfToolChangeUpdate> ToolUpdatesNeeded { get; }

      /// <summary>
      /// Tools that are no longer trained. They still need to be sent back so that they can be removed.
      /// </summary>
      public List<WcfTool> OrphanedTools { get; }

      /// <summary>
      /// Gets the type of update
      /// </summary>
      /// <returns> </returns>
      public string GetUpdateType()
      {
         return "DeviceDrawerTrainingUpdater";
      }

      /// <summary>
      /// This method may manage multiple database updates that must be executed in a transaction or it may do nothing if no update is
      /// needed.
      /// </summary>
      /// <param name="db"> Is the database connection being used to manage the update.</param>
      public void ManageUpdate(LogInfo logInfo)
      {
         WcfToolGetter toolGetter = new WcfToolGetter(logInfo.DbConnection);
         WcfToolStatusGetter statusGetter = new WcfToolStatusGetter(logInfo.DbConnection);


         ToolsDb toolDb = new ToolsDb(logInfo.DbConnection, true);
         DefaultToolDb defaultToolDb = new DefaultToolDb(logInfo.DbConnection);
         WcfDefaultToolGetter defaultToolGetter = new WcfDefaultToolGetter(logInfo.DbConnection);
         PocketsDb pocketDb = new PocketsDb(logInfo.DbConnection);
         WcfPocketGetter pocketGetter = new WcfPocketGetter(logInfo.DbConnection);
         PalletsDb palletDb = new PalletsDb(logInfo.DbConnection);
         RoiDb roiDb = new RoiDb(logInfo.DbConnection);
         WcfRoiGetter roiGetter = new WcfRoiGetter(logInfo.DbConnection);
         PocketSignaturesDb pocketSignatureDb = new PocketSignaturesDb(logInfo.DbConnection, mDeviceLocationId);

         MasterToolDb masterToolDb = new MasterToolDb(logInfo.DbConnection, false, mUdfCache);
         WcfMasterToolGetter masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
         DrawerDataDb drawerDataDb = new DrawerDataDb(logInfo.DbConnection);
         PendingUpdateDb pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);



         // invalidate drawer profile
         WcfDrawerData drawerData = drawerDataDb.GetByDrawerNumber(mDrawerNumber);

         // A drawer with no stored data still gets its pockets retrained; only the camera-training
         // flag is skipped.
         if (drawerData != null)

         {
            drawerData.ValidCameraTraining = false;
            drawerDataDb.UpdateWithPendingUpdate(drawerData, mDeviceLocationId);
         }

         // Clears everything tied to the pocket before the pocket row itself, so no tool, pallet
         // link or signature is left pointing at a deleted pocket id.
         void removePocket(WcfPocket pocket)
         {
            WcfTool tool = toolGetter.GetByPocketId(pocket.ID);

            if (tool != null)
            {
               // Only statuses that lock a tool to its pocket are queued for clearing, since the
               // tool is losing that pocket.
               List<WcfToolStatus> lockedStatuses = statusGetter.FilterByToolId(tool.ID).Where(ts => ((ToolStatuses)ts.StatusID).IsLockedWithPocket()).ToList();

               if (lockedStatuses.Count > 0)
               {
                  ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(id: tool.ID, toolStatuses: lockedStatuses.Select(cs => new WcfToolStatusUpdate(cs, logInfo.EmployeeId, StatusLogReasons.Normal, true)).ToArray()));
               }

               // The tool is kept rather than deleted; it may be taken back out of this list below
               // if the file places it in another pocket.
               OrphanedTools.Add(tool);

            }

            int pocketId = pocket.ID;

            toolDb.RemoveToolFromPocket(pocketId);
            palletDb.DeleteAnyLinkstoPocket(pocketId);
            pocketSignatureDb.Delete(pocketId);
            pocketDb.Delete(pocketId);
         }

         // With no removal list, every pocket of this drawer at this location is removed and the
         // file's items are then added back from scratch.
         if (mRemovedItems == null)
         {
            foreach (WcfPocket pocket in pocketGetter.FilterByDrawerAndDeviceLocation(mDrawerNumber, mDeviceLocationId))
            {
               removePocket(pocket);
            }

         }

         else
         {
            // Signatures are dropped for all pockets, including ones kept below, so no signature
            // outlives the retraining.
            if (mInvalidateDrawerSignatures)
            {
               foreach (WcfPocket pocket in pocketGetter.FilterByDrawerAndDeviceLocation(mDrawerNumber, mDeviceLocationId))
               pocketSignatureDb.Delete(pocket.ID);
            }

            // remove trained items that are not in the file.
            foreach (FoamFileItem it in mRemovedItems)
            {
               WcfPocket pocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, it.SNumber);

               if (pocket != null)
               {
                  removePocket(pocket);
               }


            }
         }






         // put pockets where they belong.
         foreach ((FoamFileItem foamFileItem, int toolId) in mAddedOrUpdatedItems)
         {
            // Every pocket created from a file uses individual issue behavior, so default and
            // master tools are looked up with that behavior only.
            IssueBehavior tir = IssueBehavior.Durable;

            WcfRoi wcfRoi = foamFileItem.Silhouette.GetWcfRoi();
            bool mustAddRoi = true;

            WcfTool tool = toolId == -1 ? null : toolGetter.GetByPrimaryKey(toolId);

            WcfDefaultTool defTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(foamFileItem.PartNumber, tir);

            int pocketId;

            // When no default tool exists for the part number, one is created, reusing the tool's
            // master tool, a single matching master tool, or a new one; zero or several matches
            // both lead to a new master tool.
            if (defTool == null)
            {
               WcfMasterTool mt;

               if (tool != null)
                  mt = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);

               else
               {
                  List<WcfMasterTool> mts = masterToolGetter.FilterByPartNumberAndIssueBehavior(foamFileItem.PartNumber, tir);

                  if (mts.Count == 1)
                     mt = mts.First();

                  else
                  {
                     int masterToolId = masterToolGetter.GetNextAvailableLocalId();

                     mt = new WcfMasterTool
                     {
                        Deactivated = false,
                        Description = foamFileItem.Description,
                        Id = masterToolId,
                        DefaultTolerance = null,
                        ImageUpdated = null,
                        IssueBehavior = tir,
                        PartNumber = foamFileItem.PartNumber
                     };

                     // A blank description falls back to the part number so the new master tool is
                     // never shown without a name.
                     if (string.IsNullOrWhiteSpace(mt.Description))
                        mt.Description = mt.PartNumber;

                     masterToolDb.Add(mt);

                  }

               }

               int defaultToolId = defaultToolGetter.GetNextAvailableLocalId();

               defTool = new WcfDefaultTool(defaultToolId, mt.PartNumber, mt.Description, mt.Id, mt.IssueBehavior);

               defaultToolDb.Add(defTool);

               WcfPendingUpdate rupdate = new WcfPendingUpdate
               {
                  UpdateId = defTool.Id,
                  TimeUpdated = DateTime.UtcNow,
                  LocationId = mDeviceLocationId,
                  UpdateType = PendingUpdateTypes.DefaultToolConfiguration
               };

               // Devices must be told about the new default tool separately from the drawer update
               // sent at the end.
               pendingUpdateDb.UpdateForDevice(rupdate);
            }

            WcfPocket trainedPocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, foamFileItem.SNumber);


            // If ROI is approximately a match then just update existing ROI instead of deleting old one and adding new one.
            // This is necessary to prevent going through all pockets for a drawer that are not updated.
            // All ROIs must correspond to one pocket.  If an S-Number is changed then ROI editor needs to make a new one
            // until the other configurations are completed.

            if (trainedPocket != null)
            {
               WcfRoi trainedPocketRoi = roiGetter.GetByPocketId(trainedPocket.ID);

               // Outlines within 2 units on every side count as unchanged, e.g. X 100 vs 102 keeps
               // the old outline while 100 vs 103 makes a new one. Keeping it avoids touching
               // every untouched pocket in the drawer.
               if (Math.Abs(trainedPocketRoi.Height - wcfRoi.Height) < 3 && Math.Abs(trainedPocketRoi.Width - wcfRoi.Width) < 3 &&
                    Math.Abs(trainedPocketRoi.X - wcfRoi.X) < 3 && Math.Abs(trainedPocketRoi.Y - wcfRoi.Y) < 3)

               {
                  mustAddRoi = false;
                  wcfRoi.ID = trainedPocketRoi.ID;
               }

               // Old pallet links are dropped for kept pockets too; they are rebuilt from the file
               // after all pockets exist.
               palletDb.DeleteAnyLinkstoPocket(trainedPocket.ID);
            }


            if (mustAddRoi)
            {
               wcfRoi.ID = roiGetter.GetNextAvailableLocalId();
               roiDb.Add(wcfRoi);
            }


            if (trainedPocket != null)
            {
               pocketId = trainedPocket.ID;

               // Only a new outline needs the pocket row rewritten; a reused outline keeps the
               // same id.
               if (mustAddRoi)
               {
                  trainedPocket.ROIID = wcfRoi.ID;
                  pocketDb.Update(trainedPocket);
               }
            }


            else
            {
               pocketId = pocketGetter.GetNextAvailableLocalId();

               WcfPocket pocket = new WcfPocket
               {
                  ID = pocketId,
                  Drawer = mDrawerNumber,
                  ROIID = wcfRoi.ID,

                  MasterToolID = tool?.MasterToolID ?? defTool.MasterIdDefault,
                  FoamFilePartNumber = foamFileItem.PartNumber,
                  FoamFileSNumber = foamFileItem.SNumber,
                  Tolerance = null,
                  LocationID = mDeviceLocationId
               };


               pocketDb.Add(pocket);

               // The tolerance is applied only together with an imported signature, and only if it
               // passes validation; otherwise the pocket keeps a null tolerance.
               if (foamFileItem.ImportedSignature != null)
               {
                  foamFileItem.ImportedSignature.PocketID = pocketId;
                  pocketSignatureDb.Add(foamFileItem.ImportedSignature);

                  if (foamFileItem.ImportedTolerance.HasValue)
                  {
                     if (WcfPocketValidator.ValidateTolerance(foamFileItem.ImportedTolerance, pocketId, out ValidationError tolerror))
                     {
                        pocket.Tolerance = foamFileItem.ImportedTolerance.Value;
                        pocketDb.Update(pocket);
                     }
                  }
               }


            }

            // Imported tool data is pointed at this default tool, location and pocket so the
            // new tool created below lands here.
            if (foamFileItem.ImportedToolData != null)
            {
               foamFileItem.ImportedToolData.MasterToolID = defTool.MasterIdDefault;
               foamFileItem.ImportedToolData.DefaultToolID = defTool.Id;
               foamFileItem.ImportedToolData.HomeLocationID = mDeviceLocationId;
               foamFileItem.ImportedToolData.DeviceLocationID = mDeviceLocationId;
               foamFileItem.ImportedToolData.PocketID = pocketId;
            }

            // For a new tool, imported tool data is used when present; otherwise a bare tool is
            // built from the default tool.
            if (toolId == -1)
            {
               ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(tool: foamFileItem.ImportedToolData ?? new WcfTool(defTool.MasterIdDefault, defTool.Id, mDeviceLocationId, pocketId: pocketId), id: -1));
            }

            else
            {
               WcfTool toolUpdate = null;

               // A deactivated tool placed in the file is reactivated and moved into this pocket,
               // and a warning is logged.
               if (tool?.Deactivated == true)
               {
                  toolUpdate = tool;
                  toolUpdate.Deactivated = false;
                  toolUpdate.PocketID = pocketId;
                  Log.Write(Log.Type.Warning, "Auto restoring deactivated tool in pocket:\n" + tool.LogInfo());

               }

               ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(id: toolId, newPocketId: pocketId, tool: toolUpdate));

               // if the tool was in the orphaned list since removed from drawer, then take out of drawer
               WcfTool orphanedTool = OrphanedTools.FirstOrDefault(ot => ot.ID == toolId);

               // A tool removed from one pocket but placed in another is no longer orphaned.
               if (orphanedTool != null)
                  OrphanedTools.Remove(orphanedTool);


               // Don't worry about removing from comboDrawer pockets as we didn't see any reasonable cases where a trained comboTool would remain
            }
         }


         // Create and send out pallet updates

         foreach ((FoamFileItem item, _) in mAddedOrUpdatedItems)
         {
            if (item.ParentSNumber != null)
            {
               WcfPocket palletPocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, (int)item.ParentSNumber);
               WcfPocket toolPocket = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, item.SNumber);

               palletDb.Add(new WcfPallet { LocationID = mDeviceLocationId, PalletPocketID = palletPocket.ID, ToolPocketID = toolPocket.ID });

            }
         }

         // One pending update covers profile, pockets and outlines for the drawer; ToolId carries
         // the employee id here.
         WcfPendingUpdate update = new WcfPendingUpdate
         {
            UpdateId = mDrawerNumber,
            TimeUpdated = DateTime.UtcNow,
            LocationId = mDeviceLocationId,
            ToolId = logInfo.EmployeeId,
            UpdateType = PendingUpdateTypes.OrphanedPocketSync
         };

         pendingUpdateDb.UpdateForDevice(update);


      }

   }
}
