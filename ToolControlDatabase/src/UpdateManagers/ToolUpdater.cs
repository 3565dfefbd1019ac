/*
 * Applies a batch of tool updates to the database as an IDbUpdateManager. ManageUpdate pairs each
 * update with the tool row as it was before, unless the pairs were passed to the constructor, and
 * loading them happens before any write. It then clears unique values that other tools hold, adds,
 * updates, deactivates or deletes the tool rows, creates maintenance records for tools that become
 * active, and last applies the status, maintenance, issued-tool, quantity, kit and pocket changes.
 * The previous tools are kept in mPreviousItems for GetPreviousInfo, and ToolsParentChildModified
 * reports whether any parent-child row was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class ToolUpdater: IDbUpdateManager
    {
        /// <summary>
        /// Updates in input order; with the pair-list constructor this list is built from the
        /// pairs.
        /// </summary>
        private readonly List<WcfToolUpdate> mUpdates;
        /// <summary>
        /// Previous tools aligned by index with mUpdates, with null where no stored tool was found;
        /// it stays null until the pair-list constructor or LoadPreviousItems sets it.
        /// </summary>
        private List<WcfTool> mPreviousItems;
        private readonly bool mUseDbIdentity;
        private readonly bool mCreateNewToolDeactivated;
        /// <summary>
        /// Set only by the pair-list constructor; when it is null, ManageUpdate loads the pairs
        /// from the database.
        /// </summary>
        private readonly List<UpdateAndPrevious> mUpdatesWithPrevious;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// Chains to the list constructor and then sets the deactivation flag, so only updaters
        /// built from a single update can create tools as deactivated.
        /// </summary>
        public ToolUpdater(WcfToolUpdate update, 
            IUserDefinedFieldCacheProvider udfCache, 
            bool useDbIdentity = false, 
            bool createToolAsDeactivated = false)
            : this(new List<WcfToolUpdate> { update}, udfCache, useDbIdentity)
        {
            mCreateNewToolDeactivated = createToolAsDeactivated;
        }

        /// <summary>
        /// Pairs an update with the stored tool as it was before; a null Previous makes
        /// HandleToolAddsAndUpdates treat the tool as new.
        /// </summary>
        public class UpdateAndPrevious
        {
            public UpdateAndPrevious(WcfToolUpdate update, WcfTool previous = null)
            {
                Update = update;
                Previous = previous;
            }

            public WcfToolUpdate Update { get; }
            public WcfTool Previous { get; }
        }


        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolUpdate;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();


        public ToolUpdater(List<WcfToolUpdate> updates, 
            IUserDefinedFieldCacheProvider udfCache,
            bool useDbIndentity = false)
        {
            mUpdates = updates;
            mUseDbIdentity = useDbIndentity;
            mUdfCache = udfCache;
        }

        public ToolUpdater(List<UpdateAndPrevious> updatesWithPrevious,
            IUserDefinedFieldCacheProvider udfCache,
            bool useDbIndentity = true)
        {
            mUdfCache = udfCache;
            mUpdatesWithPrevious = updatesWithPrevious;
            // Do eager load just in case there is no connection open for lazy load
            mUpdates = updatesWithPrevious.Select(uwp => uwp.Update).ToList();
            mUseDbIdentity = useDbIndentity;
            // Keeps null entries, so the list stays index-aligned with mUpdates and
            // GetPreviousInfo can count the non-null ones.
            mPreviousItems = updatesWithPrevious.Select(uwp => uwp.Previous).ToList();
        }

        public string GetUpdateType()
        {
            return "ToolUpdater";
        }

        /// <summary>
        /// Gives a count summary for more than one update, the single update's LogInfo for exactly
        /// one, and "(Empty)" for an empty or null list; for example, 3 updates give "Number of
        /// Updates = 3".
        /// </summary>
        public string GetUpdateInfo()
        {
            string updateInfo = null;
            if (mUpdates?.Count > 1)
            {
                updateInfo = $"Number of Updates = {mUpdates.Count}";
            }
            else if (mUpdates?.Count == 1)
            {
                updateInfo = mUpdates.First().LogInfo();
            }

            return updateInfo ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            // Counts only the non-null previous tools; for example, 3 updates where one tool is
            // new give "Number of previous tools / updates = 2 / 3". Before ManageUpdate, an
            // updater built from updates alone reports 0 or "(Empty)".
            if (mUpdates.Count > 1)
            {
                int count = mPreviousItems?.Count(pt => pt != null) ?? 0;
                return $"Number of previous tools / updates = {count} / {mUpdates.Count}";
            }
            if (mUpdates.Count == 1)
            {
                return mPreviousItems?.FirstOrDefault()?.LogInfo() ?? "(Empty)";
            }
            return "(Empty)";
        }

        /// <summary>
        /// Records no events: identity mode returns an empty list, and any other mode throws
        /// NotSupportedException.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            if (mUseDbIdentity)
            {
                return new List<WcfEventLog>();
            }
            throw new NotSupportedException("Change logging is not supported for this tool update.");
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfToolUpdateValidator.Validate(mUpdates, logInfo.DbConnection, mUseDbIdentity, mUdfCache);
        }

        /// <summary>
        /// Loading the previous items first makes the comparisons below use the stored state from
        /// before this update. Unique fields are cleared before tool rows are written. The
        /// associated updates run last, after the tool rows are in place.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo) 
        {
            List<UpdateAndPrevious> updatesWithPrevious = mUpdatesWithPrevious ?? LoadPreviousItems(logInfo.DbConnection);

            PreClearUniqueFields(logInfo.DbConnection);

            HandleToolAddsAndUpdates(logInfo, updatesWithPrevious);
            CreateToolMaintenancesForReactivatedTools(logInfo.DbConnection, updatesWithPrevious);
            HandleAssociatedToolUpdates(logInfo.DbConnection, updatesWithPrevious);
        }

        private List<UpdateAndPrevious> LoadPreviousItems(System.Data.Common.DbConnection dbConnection)
        {
            WcfToolGetter toolGetter = new WcfToolGetter(dbConnection);
            // The lookup key is Tool.ID when a Tool is present and ToolID otherwise; when the
            // getter returns null, the pair's Previous is null.
            List<UpdateAndPrevious> updatesWithPrevious = mUpdates.Select(u => new UpdateAndPrevious(u, toolGetter.GetByPrimaryKey(u.Tool?.ID ?? u.ToolID))).ToList();
            mPreviousItems = updatesWithPrevious.Select(uwp => uwp.Previous).ToList();
            return updatesWithPrevious;
        }

        /// <summary>
        /// For each update that carries a tool, passes the tool's ID with its Tag, or with its
        /// CustomerID and ColorTag, to ToolsDb clearing calls; each call runs only when the
        /// relevant value is non-null.
        /// </summary>
        private void PreClearUniqueFields(System.Data.Common.DbConnection dbConnection)
        {
            ToolsDb toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);
            foreach (WcfToolUpdate update in mUpdates)
            {
                if (update.Tool != null)
                {
                    if (update.Tool.Tag != null)
                    {
                        toolsDb.ClearTagNotAssignedToTool(update.Tool.ID, update.Tool.Tag);
                    }
                    if (update.Tool.CustomerID != null || update.Tool.ColorTag != null)
                    {
                        toolsDb.ClearUniqueFieldsNotAssignedToId(update.Tool.ID, update.Tool.CustomerID, update.Tool.ColorTag);
                    }
                }
            }
        }

        /// <summary>
        /// Only updates that carry a Tool are handled here. A tool with no previous row is added, a
        /// tool going from active to deactivated has its related rows removed and is then
        /// deactivated or deleted, and any other tool row is updated. New tools in non-identity
        /// mode are collected and added in one call after the loop.
        /// </summary>
        private void HandleToolAddsAndUpdates(LogInfo logInfo, List<UpdateAndPrevious> updatesWithPrevious)
        {
            var dbConnection = logInfo.DbConnection;
            ToolsDb toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);

            List<WcfTool> insertNonDbUpdatedToolsList = new List<WcfTool>();
            foreach (UpdateAndPrevious uap in updatesWithPrevious)
            {
                WcfToolUpdate update = uap.Update;
                WcfTool previous = uap.Previous;

                int toolID = update.Tool?.ID ?? update.ToolID;
                if (update.Tool != null)
                {
                    if (previous == null)
                    {
                        if (mCreateNewToolDeactivated)
                        {
                            update.Tool.Deactivated = true;
                            // need to clear these unique value columns since row is not actually being added as deactivated
                            string tagToRestore = update.Tool.Tag;
                            string customerIdToRestore = update.Tool.CustomerID;
                            int? colorTagToRestore = update.Tool.ColorTag;
                            update.Tool.Tag = null;
                            update.Tool.CustomerID = null;
                            update.Tool.ColorTag = null;

                            toolsDb.Add(update.Tool);

                            // The values are put back after Add, so the stored row lacks them
                            // while the in-memory tool still carries them.
                            update.Tool.Tag = tagToRestore;
                            update.Tool.CustomerID = customerIdToRestore;
                            update.Tool.ColorTag = colorTagToRestore;
                        }
                        else if (mUseDbIdentity) // add tool from web client
                        {
                            toolsDb.Add(update.Tool);
                        }
                        else  // dispensor data base updates
                        {
                            // These tools are not written yet, so the child rows below take the ID
                            // the update already carries.
                            insertNonDbUpdatedToolsList.Add(update.Tool);
                        }
                        // Child rows are re-pointed at update.Tool.ID; in the modes that call Add
                        // above, this runs after Add.
                        if (update.ToolStatuses != null)
                        {
                            foreach (WcfToolStatus toolStatus in update.ToolStatuses)
                            {
                                toolStatus.ToolID = update.Tool.ID;
                            }
                        }

                        if (update.ToolMaintenances != null)
                        {
                            foreach (WcfToolMaintenance toolMaintenance in update.ToolMaintenances)
                            {
                                toolMaintenance.ToolId = update.Tool.ID;
                            }
                        }

                        if (update.IssuedTool != null)
                        {
                            // A tool that logs to itself keeps doing so under the new ID. For
                            // example, with ToolId 0, LoggingToolId 0 and new ID 57, both become
                            // 57, while LoggingToolId 12 would stay 12.
                            if (update.IssuedTool.ToolId == update.IssuedTool.LoggingToolId)
                            {
                                update.IssuedTool.LoggingToolId = update.Tool.ID;
                            }
                            update.IssuedTool.ToolId = update.Tool.ID;
                        }
                    }
                    else if (!previous.Deactivated && update.Tool.Deactivated)
                    {
                        // delete tool maintenance and tool status records

                        update.ToolMaintenances = null; // delete table from update so TableUpdateManager doesn't try to insert
                        // Stored maintenances and statuses are deleted directly, and the update's
                        // lists are nulled so HandleAssociatedToolUpdates has nothing to re-add.
                        new ToolMaintenanceDb(dbConnection, false).DeleteAllForToolId(update.Tool.ID);

                        update.ToolStatuses = null;  // delete table from update so TableUpdateManager doesn't try to insert
                        new ToolStatusDb(dbConnection).DeleteAllForToolId(update.Tool.ID);

                        // The issued-tool row is read before the Delete below removes it; a
                        // LoggingToolId that differs from ToolId marks the tool as
                        // phantom-assembled.
                        var issuedTool = new IssuedToolDb(dbConnection).GetById(update.Tool.ID);
                        bool isPhantomAssembled = false;
                        if (issuedTool != null && issuedTool.LoggingToolId != issuedTool.ToolId)
                        {
                            isPhantomAssembled = true;
                        }

                        update.IssuedTool = null;
                        new IssuedToolDb(dbConnection).Delete(update.Tool.ID);

                        update.KitTools = null; // delete table from update so TableUpdateManager doesn't try to insert
                        // A parent id of -1 removes the tool's parent-child entry and sets
                        // ToolsParentChildModified.
                        AddToToolsParentChild(new ToolsParentChildDb(dbConnection), new WcfToolsParentChild(update.Tool.ID, parentId: -1)); // delete entry

                        // Only in identity mode are pending updates and in-process rows removed
                        // and the tool's active process history closed at logInfo.LogTime.
                        if (mUseDbIdentity)
                        {
                            new PendingUpdateDb(dbConnection).DeleteAllForToolId(update.Tool.ID);
                            new ToolsInProcessDb(dbConnection).DeleteByToolId(update.Tool.ID);
                            new ToolProcessHistoryDb(dbConnection).UpdateCompletionTimeByToolIdForActiveProcesses(update.Tool.ID, logInfo.LogTime);
                        }

                        if (isPhantomAssembled)
                        {
                            // This is a phantom tool. It's hits need to be logged to the assembly.
                            // Update the EventLog entries to reflect the assembly as the issuer.
                            using (var cmd = DalFactory.GetDbCommand("UPDATE EventLog SET ToolID = @parentToolID WHERE ToolID = @phantomToolID", dbConnection))
                            {
                                // EventLog rows are moved from the phantom ToolId to its
                                // LoggingToolId before the tool row itself is deleted rather than
                                // deactivated.
                                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentToolID", System.Data.SqlDbType.Int, issuedTool.LoggingToolId));
                                cmd.Parameters.Add(DalFactory.GetDbParameter("@phantomToolID", System.Data.SqlDbType.Int, issuedTool.ToolId));
                                cmd.ExecuteNonQuery();
                            }
                            toolsDb.Delete(update.Tool.ID);
                        }
                        else
                        {
                            toolsDb.Deactivate(update.Tool);
                        }
                    }
                    else
                    {
                        // Covers tools that were already deactivated, reactivations and ordinary
                        // edits.
                        toolsDb.Update(update.Tool);
                    }
                }
            }
            if (insertNonDbUpdatedToolsList.Count > 0)
            {
                // All deferred new tools are written in one batched Add.
                toolsDb.Add(insertNonDbUpdatedToolsList);
            }
        }


        /// <summary>
        /// Runs for a tool that is active in the update and whose previous row is missing or
        /// deactivated. Both a brand-new active tool and a reactivation qualify: previous
        /// Deactivated true with update false creates records, and so does a null previous. Each
        /// master maintenance of the tool's MasterToolID becomes a new maintenance row for the
        /// tool.
        /// </summary>
        private void CreateToolMaintenancesForReactivatedTools(System.Data.Common.DbConnection dbConnection, List<UpdateAndPrevious> updatesWithPrevious)
        {
            foreach (UpdateAndPrevious uap in updatesWithPrevious)
            {
                WcfToolUpdate update = uap.Update;
                WcfTool previous = uap.Previous;
                if (update.Tool?.Deactivated == false && (previous?.Deactivated ?? true))
                {
                    // tool was inactivated, so we need to create a maintenance record for the tool based on the 
                    // maintenance records configured for the master tool during the inactivation time
                    List<WcfMasterMaintenance> masterMaintenances = new MasterMaintenanceDb(dbConnection, mUseDbIdentity).GetListForMasterToolId(update.Tool.MasterToolID);
                    foreach (WcfMasterMaintenance masterMaintenance in masterMaintenances)
                    {
                        WcfToolMaintenance toolMaintenance = masterMaintenance.ConvertToNewToolMaintenance(update.Tool.ID);
                        new ToolMaintenanceDb(dbConnection, false).Add(toolMaintenance);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for an update whose tool is active, whose previous tool was active, or for every
        /// update in identity mode. toolID falls back to ToolID when the update has no Tool, so
        /// updates of only child data are applied here.
        /// </summary>
        private void HandleAssociatedToolUpdates(System.Data.Common.DbConnection dbConnection, List<UpdateAndPrevious> updatesWithPrevious)
        {
            ToolsDb toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);

            foreach (UpdateAndPrevious uap in updatesWithPrevious)
            {
                WcfToolUpdate update = uap.Update;
                WcfTool previous = uap.Previous;
                int toolID = update.Tool?.ID ?? update.ToolID;
                if ((update.Tool?.Deactivated == false) || (previous?.Deactivated == false) || mUseDbIdentity)
                {
                    // Statuses are replaced as a whole: every existing status for the tool is
                    // deleted first, so an empty list removes them all.
                    if (update.ToolStatuses != null)
                    {
                        ToolStatusDb toolStatusDb = new ToolStatusDb(dbConnection);
                        toolStatusDb.DeleteAllForToolId(toolID);
                        foreach (WcfToolStatus newToolStatus in update.ToolStatuses)
                        {
                            toolStatusDb.Add(newToolStatus);
                        }
                    }

                    if (update.ToolMaintenances != null)
                    {
                        // Existing maintenance rows are updated, not inserted, and always with
                        // isUsingDbIdentity true, whatever mUseDbIdentity is.
                        ToolMaintenanceDb toolMaintenanceDb = new ToolMaintenanceDb(dbConnection, isUsingDbIdentity: true);
                        foreach (var toolMaintenance in update.ToolMaintenances)
                        {
                            toolMaintenanceDb.Update(toolMaintenance);
                        }
                    }

                    // Applied only when UpdateIssuedTool is set and keyed by update.ToolID: a null
                    // IssuedTool deletes the row, a missing row is added and an existing one is
                    // updated.
                    if (update.UpdateIssuedTool)
                    {
                        IssuedToolDb issuedToolDb = new IssuedToolDb(dbConnection);
                        if (update.IssuedTool == null)
                        {
                            issuedToolDb.Delete(update.ToolID);
                        }
                        else if (issuedToolDb.GetById(update.ToolID) == null)
                        {
                            issuedToolDb.Add(update.IssuedTool);
                        }
                        else
                        {
                            issuedToolDb.Update(update.IssuedTool);
                        }
                    }

                    if (update.QuantityUpdate.HasValue)
                    {
                        toolsDb.UpdateQuantity(toolID, (decimal)update.QuantityUpdate);
                    }

                    if (update.KitTools != null)
                    {
                        ToolsParentChildDb toolsParentChildDb = new ToolsParentChildDb(dbConnection);
                        AddToToolsParentChild(toolsParentChildDb, new WcfToolsParentChild(toolID, parentId: -1)); // remove previous kit additions if any
                        foreach (var newKitTool in update.KitTools)
                        {
                            // Each kit child is parented to this tool, and all of them are written
                            // in one call.
                            newKitTool.ParentId = toolID;
                        }
                        AddToToolsParentChild(toolsParentChildDb, update.KitTools.ToList());
                    }

                    // KEEP THIS UPDATE LAST. This way any other updates we do are on the tray that the tool was moved to
                    if (update.PocketIdUpdate.HasValue)
                    {
                        // A PocketIdUpdate of -1 stores a null pocket; any other value is stored
                        // as given.
                        toolsDb.UpdatePocket(toolID, update.PocketIdUpdate == -1 ? (int?)null : update.PocketIdUpdate.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Set to true by either AddToToolsParentChild overload and never reset, so it reports
        /// whether any parent-child write happened during this updater's lifetime.
        /// </summary>
        public bool ToolsParentChildModified { get; private set; }

        private void AddToToolsParentChild(ToolsParentChildDb tpcDb, WcfToolsParentChild item)
        {
            tpcDb.Add(item);
            ToolsParentChildModified = true;
        }

        private void AddToToolsParentChild(ToolsParentChildDb tpcDb, List<WcfToolsParentChild> items)
        {
            tpcDb.Add(items);
            ToolsParentChildModified = true;
        }
    }
}
