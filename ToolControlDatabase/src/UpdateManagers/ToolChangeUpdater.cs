/*
 * Applies a batch of tool change requests to the database as one managed update. ManageUpdate runs
 * a fixed pipeline: load each tool's stored state, grow the batch with kit children and parents,
 * create missing master and default tool records, build per-tool updates, derive statuses, write
 * everything through ToolUpdater, then record pending updates and event logs. Every step reads and
 * mutates the shared mUpdateCache list, adding entries and editing their requests in place, so
 * later steps depend on what earlier ones left behind. LogChanges returns the event logs collected
 * during ManageUpdate, so it yields an empty list until ManageUpdate has run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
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
    /// <summary>
    /// Holds per-batch state across ManageUpdate: the work list, the shared new-id counter, event
    /// logs and resulting pending updates. An instance therefore serves one batch.
    /// </summary>
    public class ToolChangeUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Also used as the location reported in the validation exceptions this class throws.
        /// </summary>
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolChangeManager;
        /// <summary>
        /// Work list with one entry per tool touched. It starts with one entry per request, then
        /// grows: new kit children are inserted at the front, and parents and children are
        /// appended. Lookups use GetById on the entry Id. New tools all carry Id -1 until
        /// CreateToolUpdates numbers them, so several entries can share that id.
        /// </summary>
        List<UpdateCache> mUpdateCache;

        /// <summary>
        /// Pairs one change request with the tool's stored state, the WcfToolUpdate built from it,
        /// and an issue behavior that is resolved lazily and then cached.
        /// </summary>
        class UpdateCache : I_IdObject
        {
            /// <summary>
            /// postIdAssignAction runs after CreateToolUpdates has handled the entry. It is used to
            /// copy a newly assigned child id into the parent's kit row.
            /// </summary>
            public UpdateCache(WcfToolChangeUpdate update, Action<WcfToolChangeUpdate> postIdAssignAction = null)
            {
                ChangeUpdate = update;
                PostIdAssignAction = postIdAssignAction;
            }

            /// <summary>
            /// Reads through to the request, so the value changes once a new tool is given its id.
            /// </summary>
            public int Id => ChangeUpdate.Id;
            public WcfToolChangeUpdate ChangeUpdate { get; }
            public Action<WcfToolChangeUpdate> PostIdAssignAction { get; set; }
            public WcfToolUpdate PreviousTool { get; private set; }
            /// <summary>
            /// A null PreviousTool is legitimate for a new tool. This flag separates "loaded as
            /// null" from "not loaded yet", so LoadPreviousTools can be rerun and load only the
            /// entries added since.
            /// </summary>
            public bool IsPreviousToolValid { get; private set; }

            public void PreviousToolSet(WcfToolUpdate previousTool)
            {
                PreviousTool = previousTool;
                IsPreviousToolValid = true;
            }
            /// <summary>
            /// Built by CreateToolUpdates. It stays null when the update was cancelled, which keeps
            /// the entry out of execution.
            /// </summary>
            public WcfToolUpdate ToolUpdate { get; set; }
            /// <summary>
            /// Set when CreateToolUpdates assigned a fresh id. It decides whether the tool's
            /// pending updates are inserted or updated.
            /// </summary>
            public bool NewLocalTool { get; set; }

            private IssueBehavior? mIssueBehavior;
            /// <summary>
            /// Resolution order: the request's NewToolMasterInfo, then the master tool, then the
            /// default tool, then a master lookup by tool id. The first non-null result is cached,
            /// so later calls ignore the lists passed in. If every source yields null, reading
            /// .Value throws InvalidOperationException.
            /// </summary>
            public IssueBehavior GetIssueBehavior(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, List<WcfMasterTool> masterTools = null, List<WcfDefaultTool> defaultTools = null)
            {
                if(!mIssueBehavior.HasValue)
                    mIssueBehavior = ChangeUpdate.NewToolMasterInfo
                            ?.IssueBehavior 
                        ?? GetIssueBehaviorFromMasterTool(masterTools, dbConnection, udfCache)
                        ?? GetIssueBehaviorFromDefaultTool(defaultTools, dbConnection)
                        ?? new WcfMasterToolGetter(dbConnection, udfCache).GetByToolId(ChangeUpdate.Id)?.IssueBehavior;
                return mIssueBehavior.Value;
            }
            private IssueBehavior? GetIssueBehaviorFromMasterTool(List<WcfMasterTool> itemCache, DbConnection dbConnection,
                IUserDefinedFieldCacheProvider udfCache)
            {
                // Takes the first id greater than zero, checking the built update, then the
                // request, then the stored tool. Null, 0 and -1 are skipped. Example: ToolUpdate
                // is null, the request has master -1 and the stored tool has master 12, so 12 is
                // used.
                var id = new List<int?>
                {
                    ToolUpdate?.Tool?.MasterToolID, ChangeUpdate.ToolChange?.MasterToolID, 
                    PreviousTool?.Tool?.MasterToolID,
                }.FirstOrDefault(i => i > 0);

                if (!id.HasValue)
                    return null;

                // The in-memory list is checked before the database, so records created in this
                // batch that are not yet written can still be found.
                var item = itemCache?.GetById(id.Value);
                item = item ?? new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(id.Value);

                if (item == null)
                    return null;

                return item.IssueBehavior;
            }
            private IssueBehavior? GetIssueBehaviorFromDefaultTool(List<WcfDefaultTool> itemCache, DbConnection dbConnection)
            {
                // Same precedence and positive-id rule as the master lookup, applied to default
                // tool ids.
                var id = new List<int?>
                {
                    ToolUpdate?.Tool?.DefaultToolID, ChangeUpdate.ToolChange?.DefaultToolID,
                    PreviousTool?.Tool?.DefaultToolID,
                }.FirstOrDefault(i => i > 0);

                if (!id.HasValue)
                    return null;

                var item = itemCache?.GetById(id.Value);
                item = item ?? new WcfDefaultToolGetter(dbConnection).GetByPrimaryKey(id.Value);

                if (item == null)
                    return null;

                return item.IssueBehavior;
            }

        }
        /// <summary>
        /// Filled by the returned-issue logging in GetUpdatedToolIssue and by the change logger at
        /// the end of ManageUpdate. LogChanges returns it.
        /// </summary>
        private readonly List<WcfEventLog> mEventLogs = new List<WcfEventLog>();
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        private readonly EventLogInfo mEventLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Next id for new local tools. CreateToolUpdates and CreatePhantomToolPair share it so
        /// their new ids do not collide.
        /// </summary>
        private int mNextNewToolId;

        /// <summary>
        /// Only wraps the requests. Stored state is not loaded until ManageUpdate.
        /// </summary>
        public ToolChangeUpdater(List<WcfToolChangeUpdate> updates, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            mUdfCache = userDefinedFieldCache;
            mUpdateCache = updates.Select(u=>new UpdateCache(u)).ToList();
            mEventLogInfo = eventLogInfo;
        }

        public string GetUpdateType() => "ToolChangeUpdater";
        public string GetUpdateInfo()
        {
            if (mUpdateCache.Count == 0)
                return "(Empty)";
            if (mUpdateCache.Count == 1)
                return mUpdateCache.First().ChangeUpdate.LogInfo();
            return $"Number of updates = {mUpdateCache.Count}";
        }
        /// <summary>
        /// Before ManageUpdate no previous tool is loaded, so the counts read zero and the
        /// single-entry form returns "(Empty)".
        /// </summary>
        public string GetPreviousInfo()
        {
            if(mUpdateCache.Count > 1)
                return $"Number of previous tools / updates = {mUpdateCache.Count(u => u.PreviousTool != null)} / {mUpdateCache.Count}";
            if (mUpdateCache.Count == 1)
                return mUpdateCache.First().PreviousTool?.LogInfo() ?? "(Empty)";
            return "(Empty)";
        }
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return mEventLogs;
        }
        /// <summary>
        /// Validates the requests in the work list when called. Before ManageUpdate these are
        /// exactly the constructor's requests, without the kit entries added later.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfToolChangeUpdateValidator.Validate(mUpdateCache.Select(u => u.ChangeUpdate), logInfo.DbConnection, mUdfCache);
        }
        /// <summary>
        /// The order matters. Stored state must be loaded before kit handling, which reads
        /// PreviousTool. Kit expansion comes before master/default handling, so newly created
        /// children also get master and default ids. Statuses are derived after all ToolUpdates
        /// exist, because kit statuses read the children's ToolUpdate. Logging runs last, comparing
        /// each request with its stored state.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            // Reset first, because phantom tools created inside CreateToolUpdates already add to
            // it.
            ResultingPendingUpdates = new List<WcfPendingUpdate>();
            LoadPreviousTools(logInfo.DbConnection);
            var kitChildChangePendingUpdates = HandleParentChildSpecialFunctions(logInfo.DbConnection);
            var toolTypesPendingUpdates = HandleMasterAndDefaultTools(logInfo.DbConnection);
            // A location-to-parent-logging-id function built once and shared by issue-return
            // logging and change logging.
            var parentLoggingIdGetter = new ToolControlDatabase.Update.LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId_CachedGetter();
            var updatesToExecute = CreateToolUpdates(logInfo, parentLoggingIdGetter);
            AddUpdatedToolStatuses(logInfo.DbConnection, updatesToExecute);
            ExecuteToolUpdates(logInfo, updatesToExecute);
            HandlePendingUpdates(logInfo.DbConnection, updatesToExecute, toolTypesPendingUpdates, kitChildChangePendingUpdates);
            mEventLogs.AddRange(updatesToExecute.SelectMany(ute => ChangeLogging.ToolChangeLogger.LogChanges(ute.ChangeUpdate, ute.PreviousTool, parentLoggingIdGetter, logInfo, mEventLogInfo, mUdfCache)));
        }
        /// <summary>
        /// Loads only entries not yet loaded, so it can be called again after the work list grows.
        /// A request id of -1 means a new tool, which gets a null previous state. Any other id gets
        /// a snapshot of the stored tool with its quantity, pocket, maintenances, statuses, issue
        /// record and kit rows.
        /// </summary>
        private void LoadPreviousTools(DbConnection dbConnection)
        {
            var toolGetter = new WcfToolGetter(dbConnection);
            var ttGetter = new WcfToolMaintenanceGetter(dbConnection);
            var tsGetter = new WcfToolStatusGetter(dbConnection);
            var issuedToolGetter = new IssuedToolDb(dbConnection);
            var parentChildGetter = new WcfToolsParentChildGetter(dbConnection);
            foreach (var t in mUpdateCache.Where(t => !t.IsPreviousToolValid).ToList())
            {
                if (t.ChangeUpdate.Id == -1)
                {
                    t.PreviousToolSet(null);
                }
                else
                {
                    var toolId = t.ChangeUpdate.Id;
                    var tool = toolGetter.GetByPrimaryKey(toolId);
                    t.PreviousToolSet(new WcfToolUpdate
                    {
                        ToolID = toolId,
                        Tool = tool,
                        QuantityUpdate =tool.Quantity,
                        PocketIdUpdate = tool.PocketID,
                        ToolMaintenances = ttGetter.FilterByToolId(toolId).ToArray(),
                        ToolStatuses = tsGetter.FilterByToolId(toolId).ToArray(),
                        UpdateIssuedTool = true,
                        IssuedTool = issuedToolGetter.GetById(toolId),
                        KitTools = parentChildGetter.FilterByParentId(toolId).ToArray(),
                    });
                }
            }
        }
        /// <summary>
        /// Kit pending updates are computed first, from the requests as given. Then new children
        /// are added, parents of changed children are pulled in, and finally existing children are
        /// relocated to their kit's home location. The returned list later goes to UpdateForDevice.
        /// </summary>
        private List<WcfPendingUpdate> HandleParentChildSpecialFunctions(DbConnection dbConnection)
        {
            // Loaded once, so it reflects the parent-child rows as stored before this batch.
            var parentChilds = new WcfToolsParentChildGetter(dbConnection).GetAll();
            var pendingUpdates = GetAffectedKitPendingUpdates(parentChilds);
            AddNewChildrenToUpdateCache(dbConnection, mUpdateCache);
            CheckForKitChildChangesThatAffectParent(dbConnection, parentChilds);
            AddChildrenToUpdateCacheWithParentUpdates(dbConnection);
            return pendingUpdates;
        }
        /// <summary>
        /// Collects the child ids named in requests' kit rows plus the ids of the requests carrying
        /// those rows. It drops null and non-positive ids, which excludes new children and new
        /// tools. For each remaining id it takes the parent ids of the rows GetFamily returns, and
        /// emits one ToolsParentChildUpdated pending update per distinct parent, all with the same
        /// timestamp.
        /// </summary>
        private List<WcfPendingUpdate> GetAffectedKitPendingUpdates(List<WcfToolsParentChild> parentChilds)
        {
            var timeUpdate = DateTime.UtcNow;
            var updatesThatContainKits = mUpdateCache.Where(uc => uc.ChangeUpdate?.KitTools != null).ToList();
            return updatesThatContainKits
                .SelectMany(uc => uc.ChangeUpdate.KitTools.Select(tpc => tpc.ChildId))
                .Concat(updatesThatContainKits.Select(ak => ak.Id).Cast<int?>())
                .Where(id => id > 0)
                .Distinct()
                .SelectMany(id => parentChilds.GetFamily(id.Value))
                .Select(tpc => tpc.ParentId)
                .Distinct()
                .Select(id => new WcfPendingUpdate(PendingUpdateTypes.ToolsParentChildUpdated, id, mEventLogInfo.DeviceLocationId, timeUpdate, 0, 0))
                .ToList();
        }
        /// <summary>
        /// For each entry whose kit rows have no ChildId, it creates an entry for the new child.
        /// The child is the given NewChildTool if present, otherwise a tool built from
        /// ChildMasterId with default and id -1, placed at the parent's device and home locations.
        /// </summary>
        private void AddNewChildrenToUpdateCache(DbConnection dbConnection, List<UpdateCache> updateCaches)
        {
            foreach (var uc in updateCaches.Where(u =>
                u.ChangeUpdate.KitTools?.Any(kt => kt.ChildId == null) == true).ToList())
            {
                // For a new parent PreviousTool is null, so its request must carry a ToolChange
                // for these locations to resolve.
                var deviceLocationId = uc.ChangeUpdate.ToolChange?.DeviceLocationID ??
                                       uc.PreviousTool.Tool.DeviceLocationID;
                var homeLocationId = uc.ChangeUpdate.ToolChange?.HomeLocationID ?? uc.PreviousTool.Tool.HomeLocationID;

                foreach (var kt in uc.ChangeUpdate.KitTools.Where(kt => kt.ChildId == null).ToList())
                {
                    UpdateCache update;
                    if (kt.NewChildTool == null)
                    {
                        update = new UpdateCache(new WcfToolChangeUpdate(-1,
                            new WcfTool(kt.ChildMasterId.Value, -1, deviceLocationId, homeLocationId, null, -1)));
                        // A generated child whose issue behavior is not durable starts with
                        // quantity 0. The resolved behavior stays cached on the entry.
                        if (!update.GetIssueBehavior(dbConnection, mUdfCache).IsDurable())
                            update.ChangeUpdate.ToolChange.Quantity = 0;
                    }
                    else
                        update = new UpdateCache(kt.NewChildTool);
                    // Captures the kit row, so once CreateToolUpdates numbers the child, the
                    // parent's row gets the new id.
                    update.PostIdAssignAction = u => kt.ChildId = u.ToolChange.ID;
                    // Inserting at the front puts the child ahead of its parent, so
                    // CreateToolUpdates numbers the child and fills the kit row before it reaches
                    // the parent.
                    mUpdateCache.Insert(0, update);
                    // Recursion handles a new child that is itself a kit with children still
                    // lacking ids.
                    AddNewChildrenToUpdateCache(dbConnection, new List<UpdateCache> { update });
                }
            }
        }
        /// <summary>
        /// Finds entries that change an issue or quantity, or whose ToolChange differs from the
        /// stored quantity or deactivation. For each parent-child row found by GetById with such an
        /// entry's id, it adds an empty request for that row's parent unless the parent is already
        /// listed, then loads those parents' state.
        /// </summary>
        private void CheckForKitChildChangesThatAffectParent(DbConnection dbConnection, List<WcfToolsParentChild> parentChilds)
        {
            var childChanges = mUpdateCache.Where(uc => uc.ChangeUpdate.IssuedToolChange != null
                                                  || uc.ChangeUpdate.QuantityChange != null 
                                                  || (uc.ChangeUpdate.ToolChange != null && (uc.ChangeUpdate.ToolChange.Quantity != uc.PreviousTool?.Tool.Quantity 
                                                                                         || uc.ChangeUpdate.ToolChange.Deactivated != uc.PreviousTool?.Tool.Deactivated))).ToList();
            if(childChanges.Count == 0)
                return;
            var parents = childChanges.Select(uc => parentChilds.GetById(uc.Id)).Where(pc => pc != null && mUpdateCache.GetById(pc.ParentId) == null).Select(pc => pc.ParentId).Distinct().ToList();
            foreach (var parentId in parents)
                mUpdateCache.Add(new UpdateCache(new WcfToolChangeUpdate(parentId)));
            if(parents.Count > 0)
                LoadPreviousTools(dbConnection);
        }
        /// <summary>
        /// Walks kits level by level and makes every existing child's home location equal to its
        /// kit's home location. Despite its name, deviceLocationId holds the parent's
        /// HomeLocationID.
        /// </summary>
        private void AddChildrenToUpdateCacheWithParentUpdates(DbConnection dbConnection)
        {
            var toolGetter = new WcfToolGetter(dbConnection);
            // Every entry's issue behavior is resolved here, and an entry with no resolvable
            // behavior throws.
            var parentToolsQueue = new Queue<UpdateCache>(mUpdateCache.Where(uc => uc.GetIssueBehavior(dbConnection, mUdfCache) == IssueBehavior.Kit));
            var partentToolsAddedForReload = new List<UpdateCache>();
            while (parentToolsQueue.Count > 0)
            {
                var parentChange = parentToolsQueue.Dequeue();
                var deviceLocationId = parentChange.ChangeUpdate.ToolChange?.HomeLocationID ?? parentChange.PreviousTool.Tool.HomeLocationID;
                // Kit rows come from the request, else from the stored tool, else an empty set
                // when the tool has neither.
                foreach (var child in parentChange.ChangeUpdate.KitTools ?? parentChange.PreviousTool?.KitTools ?? new WcfToolsParentChild[0])
                {
                    // Null child ids are skipped. Those are new children, which already took the
                    // parent's home location when created.
                    if (child.ChildId > 0)
                    {
                        var childUpdate = mUpdateCache.GetById(child.ChildId.Value);
                        if (childUpdate != null)
                        {
                            if (childUpdate.ChangeUpdate.ToolChange != null)
                            {
                                // Setting childUpdate to null marks the child as unchanged, so it
                                // is not queued as a nested kit.
                                if (childUpdate.ChangeUpdate.ToolChange.HomeLocationID != deviceLocationId)
                                    childUpdate.ChangeUpdate.ToolChange.HomeLocationID = deviceLocationId;
                                else
                                    childUpdate = null;
                            }
                            else if (childUpdate.PreviousTool.Tool.HomeLocationID != deviceLocationId)
                            {
                                // A child with no ToolChange gets a copy of its stored tool with
                                // only the home location replaced.
                                childUpdate.ChangeUpdate.ToolChange = new WcfTool(childUpdate.PreviousTool.Tool)
                                {HomeLocationID = deviceLocationId};
                            }
                            else
                                childUpdate = null;
                        }
                        else
                        {
                            // A child not yet listed is read from the database. Its entry carries
                            // the relocated tool, or a null ToolChange when it already matches.
                            // Either way the entry is added so its stored state gets loaded.
                            var tool = toolGetter.GetByPrimaryKey(child.ChildId.Value);
                            if (tool.HomeLocationID != deviceLocationId)
                                tool.HomeLocationID = deviceLocationId;
                            else
                                tool = null;
                            childUpdate = new UpdateCache(new WcfToolChangeUpdate(child.ChildId.Value, tool));
                            mUpdateCache.Add(childUpdate);
                        }


                        // Nested kits are held back until their stored state is loaded, which
                        // happens when the current level's queue empties.
                        if (childUpdate != null && childUpdate.GetIssueBehavior(dbConnection, mUdfCache) == IssueBehavior.Kit && !parentToolsQueue.Contains(childUpdate))
                            partentToolsAddedForReload.Add(childUpdate);
                    }
                }
                // At the end of each level, state is loaded for the entries added and the
                // held-back kits become the next level. The loop ends when a level adds no kits.
                if(parentToolsQueue.Count == 0)
                {
                    LoadPreviousTools(dbConnection);
                    partentToolsAddedForReload.ForEach(ptrc => parentToolsQueue.Enqueue(ptrc));
                    partentToolsAddedForReload.Clear();
                }
            }
        }
        /// <summary>
        /// For new tools (ToolChange.ID == -1) this fills in a missing master id, default id or
        /// both, creating records when no match exists. New ids start one above the larger of the
        /// highest pending local id and the highest existing id below 100000. Example: existing
        /// default ids 3, 9 and 100123 with a pending maximum of 11 start at 12. The method returns
        /// NewDefaultTools pending updates.
        /// </summary>
        private List<WcfPendingUpdate> HandleMasterAndDefaultTools(DbConnection dbConnection)
        {
            var pendingUpdateGetter = new PendingUpdateDb(dbConnection);
            var defaultToolGetter = new DefaultToolDb(dbConnection, false);
            var defaultTools = new WcfDefaultToolGetter(dbConnection).GetAll();
            // DefaultIfEmpty(0) makes an empty table count as 0, so the first id is one above the
            // pending maximum, or 1.
            var maxNewDefaultId = 1 + Math.Max(pendingUpdateGetter.GetMaxLocalId(PendingUpdateTypes.NewDefaultTools),
                                      defaultTools.Select(dt => dt.Id).Where(id => id < 100000).DefaultIfEmpty(0).Max());
            var newDefaultTools = new List<WcfDefaultTool>();
            var masterToolGetter = new MasterToolDb(dbConnection, false, mUdfCache);
            var masterTools = new WcfMasterToolGetter(dbConnection, mUdfCache).GetAll();
            var maxNewMasterId = 1 + Math.Max(pendingUpdateGetter.GetMaxLocalId(PendingUpdateTypes.NewMasterTools),
                                     masterTools.Select(mt => mt.Id).Where(id => id < 100000).DefaultIfEmpty(0).Max());
            var newMasterTools = new List<WcfMasterTool>();
            var resulting = new List<WcfPendingUpdate>();
            foreach (var updateCache in mUpdateCache)
            {
                var update = updateCache.ChangeUpdate;
                // A null ToolChange gives null, which is not -1, so only new tools go on.
                if (update.ToolChange?.ID != -1)
                    continue;

                // Master known, default missing: it reuses a default with the master's part number
                // and issue behavior, or creates one linked to the master.
                if (update.ToolChange.MasterToolID != -1 && update.ToolChange.DefaultToolID == -1)
                {
                    var master = masterTools.GetById(update.ToolChange.MasterToolID);
                    var dt = defaultTools.GetByPartNumberIssueBehavior(master.PartNumber, master.IssueBehavior);
                    if (dt != null)
                    {
                        update.ToolChange.DefaultToolID = dt.Id;
                    }
                    else
                    {
                        dt = new WcfDefaultTool(maxNewDefaultId++, master.PartNumber, master.Description,
                            master.Id, master.IssueBehavior);
                        newDefaultTools.Add(dt);
                        // Adding the new default to the in-memory list lets later requests in this
                        // batch with the same part number and behavior reuse it instead of
                        // creating a duplicate.
                        defaultTools.Add(dt);
                        update.ToolChange.DefaultToolID = dt.Id;
                        resulting.Add(new WcfPendingUpdate
                        {
                            UpdateId = dt.Id,
                            TimeUpdated = DateTime.UtcNow,
                            LocationId = update.ToolChange.DeviceLocationID,
                            UpdateType = PendingUpdateTypes.NewDefaultTools
                        });
                    }
                }
                else if (update.ToolChange.MasterToolID == -1 && update.ToolChange.DefaultToolID != -1)
                {
                    var dt = defaultTools.GetById(update.ToolChange.DefaultToolID);
                    update.ToolChange.MasterToolID = dt.MasterIdDefault;
                }
                else if (update.ToolChange.MasterToolID == -1 && update.ToolChange.DefaultToolID == -1)
                {
                    var dt = defaultTools.GetByPartNumberIssueBehavior(update.NewToolMasterInfo.PartNumber,
                        update.NewToolMasterInfo.IssueBehavior);
                    if (dt != null)
                    {
                        update.ToolChange.DefaultToolID = dt.Id;
                        update.ToolChange.MasterToolID = dt.MasterIdDefault;
                    }
                    else
                    {
                        var master = new WcfMasterTool
                        {
                            Id = maxNewMasterId++, PartNumber = update.NewToolMasterInfo.PartNumber,
                            Description = update.NewToolMasterInfo.Description,
                            IssueBehavior = update.NewToolMasterInfo.IssueBehavior, IssueUnit = update.NewToolMasterInfo.UnitsId,
                        };
                        newMasterTools.Add(master);
                        masterTools.Add(master);
                        update.ToolChange.MasterToolID = master.Id;
                        dt = new WcfDefaultTool(maxNewDefaultId++, master.PartNumber, master.Description,
                            master.Id, master.IssueBehavior);
                        newDefaultTools.Add(dt);
                        defaultTools.Add(dt);
                        update.ToolChange.DefaultToolID = dt.Id;
                        resulting.Add(new WcfPendingUpdate
                        {
                            UpdateId = dt.Id,
                            TimeUpdated = DateTime.UtcNow,
                            LocationId = update.ToolChange.DeviceLocationID,
                            UpdateType = PendingUpdateTypes.NewDefaultTools,
                        });
                    }
                }
            }

            // Each counter is one past the last id handed out, so this trips once an id of 100000
            // or more was allocated. Nothing has been written yet at this point.
            if (maxNewDefaultId > 100000 || maxNewMasterId > 100000)
                throw new ToolControlValidationException(ConditionLocations.ToolChangeManager,
                    new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty,
                            $"Maximum new id > {100000}"),
                    });

            if (newMasterTools.Count > 0)
                masterToolGetter.Add(newMasterTools);
            if (newDefaultTools.Count > 0)
                defaultToolGetter.Add(newDefaultTools);
            // Resolves each entry's behavior using lists that include this batch's new records.
            // Entries resolved earlier keep their cached value.
            mUpdateCache.ForEach(uc => uc.GetIssueBehavior(dbConnection, mUdfCache, masterTools, defaultTools));
            return resulting;
            }
        /// <summary>
        /// Numbers new tools and builds each entry's WcfToolUpdate. For stored tools it merges
        /// maintenances, settles the issue (which may create a phantom tool or cancel the update),
        /// keeps the stored pocket and deducts consumables. It returns only entries that got a
        /// ToolUpdate.
        /// </summary>
        private List<UpdateCache> CreateToolUpdates(LogInfo logInfo, Func<int?, int?> parentLoggingIdGetter)
        {
            var pendingUpdateGetter = new ToolControlDatabase.Update.PendingUpdateDb(logInfo.DbConnection);
            // Starts above both stored local ids and ids held in pending updates. Phantom tools
            // created below also advance this counter.
            mNextNewToolId = 1 + Math.Max(new ToolControlDatabase.Update.ToolsDb(logInfo.DbConnection, false).GetMaxLocalId(), pendingUpdateGetter.GetMaxLocalToolId());
            foreach (var updateCache in mUpdateCache)
            {
                var update = updateCache.ChangeUpdate;
                try
                {
                    var previousTool = updateCache.PreviousTool;
                    List<WcfToolMaintenance> modifiedMaintenanceList = null;
                    WcfIssuedTool modifiedIssue = null;
                    if (previousTool != null)
                    {
                        modifiedMaintenanceList = GetUpdatedToolMaintenances(update, previousTool);
                        modifiedIssue = GetUpdatedToolIssue(logInfo, updateCache, parentLoggingIdGetter, out var cancelUpdate);
                        // Continue leaves ToolUpdate null, which drops the entry from execution.
                        // The finally block still runs.
                        if (cancelUpdate)
                            continue;
                        // Without an explicit PocketIdUpdate, a full tool change keeps the stored
                        // pocket.
                        if (update.ToolChange != null && update.PocketIdUpdate == null && previousTool.Tool.PocketID != update.ToolChange.PocketID)
                            update.ToolChange.PocketID = previousTool.Tool.PocketID;
                        // A non-durable issue with no explicit quantity change takes the issued
                        // amount out of stock. Example: stock 10, issue 3, so QuantityChange is -3
                        // and QuantityUpdate below becomes 7.
                        if (update.QuantityChange == null && update.IssuedToolChange != null &&
                            !update.IssuedToolChange.IssuedTool.IssueBehavior.IsDurable())
                        {
                            var issuedChange = update.IssuedToolChange.QuantityToIssue;
                            //Consumables issue already made
                            if (issuedChange > 0)
                            {
                                update.QuantityChange = -issuedChange;
                            }
                        }
                    }
                    else
                    {
                        // The id goes to the request, and through it to the entry Id, as well as
                        // to the tool record, so GetById and the kit-row callback see it.
                        update.Id = mNextNewToolId++;
                        update.ToolChange.ID = update.Id;
                        updateCache.NewLocalTool = true;
                    }

                    updateCache.ToolUpdate = new WcfToolUpdate
                    {
                        ToolID = update.Id,
                        Tool = update.ToolChange,
                        ToolMaintenances = modifiedMaintenanceList?.ToArray(),
                        UpdateIssuedTool = update.IssuedToolChange != null,
                        IssuedTool = modifiedIssue,
                        QuantityUpdate = update.QuantityChange == null ? null : previousTool.Tool.Quantity + update.QuantityChange,
                        PocketIdUpdate = update.PocketIdUpdate,
                        KitTools = update.KitTools,
                    };
                }
                finally
                {
                    // Runs even when the entry is cancelled or throws, so a parent's kit row
                    // always receives the child's id once handled.
                    updateCache.PostIdAssignAction?.Invoke(updateCache.ChangeUpdate);
                }
            }

            // Checked after the loop, so it also counts ids taken by phantom tools, which shared
            // the counter.
            if (mNextNewToolId > 100000)
                throw new ToolControlValidationException(ConditionLocations.ToolChangeManager,
                    new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty,
                            $"maximum new toolId > {100000}"),
                    });
            return mUpdateCache.Where(uc=> uc.ToolUpdate != null).ToList();
        }
        /// <summary>
        /// Starts from the stored maintenance rows. On a durable return it adds one to Issues on
        /// every row that has an Issues value. Requested rows then replace stored rows with the
        /// same MasterMaintenanceId. It returns null when nothing changed, which leaves
        /// maintenances untouched and skips the maintenance pending update.
        /// </summary>
        private List<WcfToolMaintenance> GetUpdatedToolMaintenances(WcfToolChangeUpdate update, WcfToolUpdate previousTool)
        {
            var maintenanceChanged = update.ToolMaintenanceChanges.Count() > 0;
            var tools = new List<WcfToolMaintenance>();
            if (previousTool.ToolMaintenances != null)
                tools.AddRange(previousTool.ToolMaintenances);
            if (update.IssuedToolChange != null
                && update.IssuedToolChange.QuantityToReturn > 0
                && update.IssuedToolChange.IssuedTool.IssueBehavior.IsDurable())
            {
                foreach (var t in tools
                    .Where(pm => pm.Issues != null)
                    .Union(
                        update.ToolMaintenanceChanges.Where(tm => tm.Issues != null)
                    )
                    .ToList())
                {
                    t.Issues += 1;
                    maintenanceChanged = true;
                }
            }
            if (maintenanceChanged)
            {
                tools.RemoveAll(m => update.ToolMaintenanceChanges.Any(tm => tm.MasterMaintenanceId == m.MasterMaintenanceId));
                tools.AddRange(update.ToolMaintenanceChanges);
            }
            else
                tools = null;
            return tools;
        }
        /// <summary>
        /// Returns the issue record to store, or null. With no open issue and a positive net issue:
        /// a returnable consumable moves the issue onto a new phantom tool and returns null. Other
        /// non-consumables return the issue with the net quantity, and consumables return null.
        /// With an open issue: returning more than is open throws, and returning less leaves the
        /// remainder. Example: 5 open, return 2, leaves 3.
        /// </summary>
        private WcfIssuedTool GetUpdatedToolIssue(LogInfo logInfo, UpdateCache updateCache,
            Func<int?, int?> parentLoggingIdGetter, out bool cancelUpdate)
        {
            var update = updateCache.ChangeUpdate;
            var previousTool = updateCache.PreviousTool;
            cancelUpdate = false;
            if (update.IssuedToolChange != null)
            {
                var issueBehavior = updateCache.GetIssueBehavior(logInfo.DbConnection, mUdfCache);
                if (previousTool.IssuedTool == null)
                {
                    if (update.IssuedToolChange.QuantityToIssue > 0)
                    {
                        if (issueBehavior == IssueBehavior.ReturnableConsumable)
                        {
                            // Net quantity is issued minus returned in the same request. Zero or
                            // less creates nothing.
                            update.IssuedToolChange.IssuedTool.Quantity = update.IssuedToolChange.QuantityToIssue - update.IssuedToolChange.QuantityToReturn;
                            if (update.IssuedToolChange.IssuedTool.Quantity > 0)
                                CreatePhantomToolPair(previousTool, update.IssuedToolChange.IssuedTool, logInfo);
                            return null;
                        }
                        if (issueBehavior != IssueBehavior.Consumable && issueBehavior != IssueBehavior.ReturnableConsumable)
                        {
                            update.IssuedToolChange.IssuedTool.Quantity = update.IssuedToolChange.QuantityToIssue - update.IssuedToolChange.QuantityToReturn;
                            if (update.IssuedToolChange.IssuedTool.Quantity > 0)
                                return update.IssuedToolChange.IssuedTool;
                        }
                    }
                }
                else
                {
                    // A full return of a non-returnable-consumable falls through to null. Because
                    // UpdateIssuedTool is true, the stored issue is replaced by null.
                    if (previousTool.IssuedTool.Quantity < update.IssuedToolChange.QuantityToReturn)
                        throw new ArgumentOutOfRangeException("Cannot return more than is issued");
                    else if (previousTool.IssuedTool.Quantity > update.IssuedToolChange.QuantityToReturn)
                    {
                        if(update.IssuedToolChange.QuantityToReturn > 0)
                            update.IssuedToolChange.IssuedTool.Quantity = previousTool.IssuedTool.Quantity - update.IssuedToolChange.QuantityToReturn;
                        return update.IssuedToolChange.IssuedTool;
                    }
                    else if (issueBehavior == IssueBehavior.ReturnableConsumable)
                    {
                        //This is the last bit coming back
                        var oldIssue = previousTool.IssuedTool;
                        // The log uses the home location of the tool the issue points to, which is
                        // the phantom tool, and that location's parent logging location.
                        var toolDeviceLocationId = new ToolControlDatabase.Getters.WcfToolGetter(logInfo.DbConnection)
                            .GetByPrimaryKey(oldIssue.ToolId).HomeLocationID;
                        var parentLocationId =
                            new ToolControlDatabase.Update.LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(toolDeviceLocationId);
                        var issueToLog = new WcfIssuedTool
                        {
                            EmployeeId = previousTool.IssuedTool.EmployeeId,
                            ToolId = previousTool.IssuedTool.LoggingToolId,
                            LocationId = previousTool.IssuedTool.LocationId,
                            GenericId = previousTool.IssuedTool.GenericId,
                            WorkOrder = previousTool.IssuedTool.WorkOrder,
                        };
                        // Both quantity arguments are the full open quantity, since everything
                        // came back.
                        mEventLogs.Add(ToolControlOperations.EventLog.DbChange.IssuedToolLogBuilder.Returned(
                            logInfo.LogTime, logInfo.EmployeeId,
                            issueToLog,
                            toolDeviceLocationId, parentLocationId, parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId), 
                            oldIssue.Quantity, oldIssue.Quantity, mEventLogInfo?.SessionID, mEventLogInfo.DeviceLocationId));
                        DestroyPhantomToolPair(previousTool.IssuedTool, previousTool.Tool.DeviceLocationID, logInfo);
                        // Cancelled because deactivating the phantom tool replaces any update to
                        // this entry.
                        cancelUpdate = true;
                        return null;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Creates a zero-quantity tool copying the parent's master, default, locations, user
        /// fields and serial number, and moves the issue onto it. The id is the larger of the
        /// database's next local id and the shared counter, and the counter moves past it. The tool
        /// is written immediately and an UpdateTool pending update is recorded.
        /// </summary>
        private void CreatePhantomToolPair(WcfToolUpdate parentTool, WcfIssuedTool issuedTool, LogInfo logInfo)
        {
            var parentChangedTool = parentTool.Tool;
            var idToolGetter = new WcfToolGetter(logInfo.DbConnection);
            var newHistoryId = Math.Max(idToolGetter.GetNextAvailableLocalId(), mNextNewToolId);
            mNextNewToolId = newHistoryId + 1;
            var tool = new WcfTool(parentChangedTool.MasterToolID, parentChangedTool.DefaultToolID,
                parentChangedTool.DeviceLocationID, parentChangedTool.HomeLocationID, null, newHistoryId)
            {
                Quantity = 0,
                User01 = parentChangedTool.User01,
                User02 = parentChangedTool.User02,
                SerialNumber = parentChangedTool.SerialNumber,
            };
            issuedTool.ToolId = tool.ID;
            var update = new WcfToolUpdate
            {
                ToolID = tool.ID,
                UpdateIssuedTool = true,
                IssuedTool = issuedTool,
                Tool = tool,
                ToolStatuses = null,
                ToolMaintenances = parentTool.ToolMaintenances?.ToArray(),
            };
            new ToolUpdater(update, mUdfCache, 
                useDbIdentity: false)
                .ManageUpdate(logInfo);
            var pendingUpdate =
            new WcfPendingUpdate
            {
                LocationId = parentChangedTool.DeviceLocationID,
                ToolId = update.Tool.ID,
                TimeUpdated = DateTime.UtcNow,
                UpdateType = PendingUpdateTypes.UpdateTool,
            };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(pendingUpdate);
            ResultingPendingUpdates.Add(pendingUpdate);
        }
        /// <summary>
        /// Deactivates the tool the issue points to, if it exists. The UpdateTool pending update is
        /// recorded either way, at the location the caller passes.
        /// </summary>
        private void DestroyPhantomToolPair(WcfIssuedTool issuedTool, int toolDeviceLocationId, LogInfo logInfo)
        {
            var tool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(issuedTool.ToolId);
            if (tool != null)
            {
                tool.Deactivated = true;
                new ToolUpdater(new WcfToolUpdate
                {
                    ToolID = tool.ID,
                    Tool = tool,
                },mUdfCache,
                    useDbIdentity: false)
                    .ManageUpdate(logInfo);
            }

            var pendingUpdate =
                new WcfPendingUpdate
                {
                    LocationId = toolDeviceLocationId,
                    ToolId = issuedTool.ToolId,
                    TimeUpdated = DateTime.UtcNow,
                    UpdateType = PendingUpdateTypes.UpdateTool,
                };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(pendingUpdate);
            ResultingPendingUpdates.Add(pendingUpdate);
        }

        /// <summary>
        /// Runs once every entry has its ToolUpdate, because kit statuses read the children's issue
        /// data.
        /// </summary>
        private void AddUpdatedToolStatuses(DbConnection dbConnection, List<UpdateCache> updatesToExecute)
        {
            updatesToExecute.ForEach(uc => 
                uc.ToolUpdate.ToolStatuses = GetUpdatedToolStatuses(dbConnection, uc)?.ToArray());
        }

        /// <summary>
        /// Takes the requested status changes. A kit adds derived kit statuses when its master has
        /// StatusOnTemplateMismatch; otherwise it clears every kit status the tool holds. It
        /// returns null when there is no change. Otherwise it returns the stored list minus the
        /// changed status ids, plus the ones being set. Example: stored A and B, set B and clear A,
        /// gives only the new B.
        /// </summary>
        private List<WcfToolStatus> GetUpdatedToolStatuses(DbConnection dbConnection, UpdateCache updateCache)
        {
            var toolStatusChangeList = updateCache.ChangeUpdate.ToolStatusChanges.ToList();
            
            if (updateCache.GetIssueBehavior(dbConnection, mUdfCache) == IssueBehavior.Kit)
            {
                var toolGetter = new WcfMasterToolGetter(dbConnection, mUdfCache);
                var masterId = updateCache.ChangeUpdate?.ToolChange?.MasterToolID;
                WcfMasterTool masterTool;
                // A request without ToolChange has no master id, so the master is found through
                // the tool id.
                if(masterId == null)
                    masterTool = toolGetter.GetByToolId(updateCache.Id);
                else
                    masterTool = toolGetter.GetByPrimaryKey(masterId.Value);
                if (masterTool.StatusOnTemplateMismatch)
                {
                    toolStatusChangeList.AddRange(GetUpdatedKitToolStatuses(dbConnection, updateCache));
                }
                else
                {
                    var standardDeleteStatuses = (updateCache.PreviousTool?.ToolStatuses ?? new WcfToolStatus[0]).Select(ts => (ToolStatuses)ts.StatusID).Where(ts => ts.IsKitStatus());
                    toolStatusChangeList.AddRange(standardDeleteStatuses.Select(ts =>
                        new WcfToolStatusUpdate(new WcfToolStatus
                            {
                                ToolID = updateCache.Id, StatusID = (int)ts, DateApplied = DateTime.UtcNow
                            },
                            null, StatusLogReasons.Normal, true)));
                }
            }

            if (toolStatusChangeList.Count() == 0)
                return null;

            var toolStatuses = updateCache.PreviousTool?.ToolStatuses?.ToList() ?? new List<WcfToolStatus>();
            toolStatuses.RemoveAll(s => toolStatusChangeList.Any(c => c.ToolStatus.StatusID == s.StatusID));
            toolStatuses.AddRange(toolStatusChangeList.Where(c => !c.Clearing).Select(c => c.ToolStatus));
            return toolStatuses;
        }
        /// <summary>
        /// Matches each kit row against the parent master's template rows. A durable child uses one
        /// unit of the template's MinQuantity, and the row is dropped at zero; a non-durable child
        /// drops its row outright. An unmatched child or a leftover row gives KitIncomplete, a
        /// non-durable quantity below MinQuantity gives KitLowQuantity, and any child issued out
        /// gives KitTemplateMismatch. It returns set updates for new kit statuses and clear updates
        /// for ones that no longer apply.
        /// </summary>
        private List<WcfToolStatusUpdate> GetUpdatedKitToolStatuses(DbConnection dbConnection, UpdateCache updateCache)
        {
            var missingChild = false;
            var childLateWarning = false;
            var newKitsWithoutChild = false;

            var kitTools = updateCache.ChangeUpdate?.KitTools ?? updateCache.PreviousTool?.KitTools ?? new WcfToolsParentChild[0];
            var parentMasterToolId = updateCache.ChangeUpdate.ToolChange?.MasterToolID ?? updateCache.PreviousTool.Tool.MasterToolID;
            var mToolGetter = new ToolControlDatabase.Getters.WcfMasterToolParentChildGetter(dbConnection);
            var parentChildTemplates = mToolGetter.FilterByParentId(parentMasterToolId);
            foreach(var child in kitTools)
            {
                var child_updateCache = mUpdateCache.GetById(child.Id);
                var childMasterTooldId = child_updateCache.ChangeUpdate.ToolChange?.MasterToolID ?? child_updateCache.PreviousTool.Tool.MasterToolID;
                // Picks the first template row for which IsUnique returns false for this parent
                // master, child master and LocationGenericsId.
                var parentChildTemplate = parentChildTemplates.FirstOrDefault(ktt => !ktt.IsUnique(parentMasterToolId, childMasterTooldId, child.LocationGenericsId));
                if (!missingChild)
                {
                    if(parentChildTemplate != null)
                    {
                        if(child_updateCache.GetIssueBehavior(dbConnection, mUdfCache).IsDurable())
                        {
                            if((--parentChildTemplate.MinQuantity) == 0)
                                parentChildTemplates.Remove(parentChildTemplate);
                        }
                        else
                        {
                            parentChildTemplates.Remove(parentChildTemplate);
                        }
                    }
                    else
                        missingChild = true;
                }

                // A non-durable row was removed without being decremented, so this compares
                // against its full MinQuantity.
                if (!childLateWarning && parentChildTemplate != null && !child_updateCache.GetIssueBehavior(dbConnection, mUdfCache).IsDurable())
                    childLateWarning = (child_updateCache.ChangeUpdate.ToolChange?.Quantity ?? child_updateCache.PreviousTool.Tool.Quantity) < parentChildTemplate.MinQuantity;

                // Uses the issue set in this batch when there is one. Otherwise, when this batch
                // leaves the issue untouched, it uses the stored issue.
                if(child_updateCache.ToolUpdate?.IssuedTool != null)
                    newKitsWithoutChild |= child_updateCache.ToolUpdate.IssuedTool.Quantity > 0;
                else if (child_updateCache.ToolUpdate?.UpdateIssuedTool != true)
                    newKitsWithoutChild |= child_updateCache.PreviousTool?.IssuedTool?.Quantity > 0;

                // Once all three flags are set, no further child can change the result.
                if (newKitsWithoutChild && childLateWarning && missingChild)
                    break;
            }

            var allStatues = new List<ToolStatuses>();
            if (missingChild || parentChildTemplates.Count > 0)
                allStatues.Add(ToolStatuses.KitIncomplete);
            if (childLateWarning)
                allStatues.Add(ToolStatuses.KitLowQuantity);
            if (newKitsWithoutChild)
                allStatues.Add(ToolStatuses.KitTemplateMismatch);

            var existingStatused = (updateCache.PreviousTool?.ToolStatuses ?? new WcfToolStatus[0]).Select(ts => (ToolStatuses)ts.StatusID).Where(ts => ts.IsKitStatus());

            // Set difference in both directions: statuses newly needed are added, and stored kit
            // statuses no longer needed are cleared.
            return allStatues.Except(existingStatused).Select(ts =>
                        new WcfToolStatusUpdate(new WcfToolStatus
                        {
                            ToolID = updateCache.Id, StatusID = (int)ts, DateApplied = DateTime.UtcNow
                        },
                        null, StatusLogReasons.Normal, false))
                    .Concat(existingStatused.Except(allStatues).Select(ts =>
                        new WcfToolStatusUpdate(new WcfToolStatus
                            {
                                ToolID = updateCache.Id, StatusID = (int)ts, DateApplied = DateTime.UtcNow
                            },
                            null, StatusLogReasons.Normal, true)))
                .ToList();
        }

        /// <summary>
        /// Validates all built updates together and throws before any write on error. After
        /// writing, it recomputes top parent ids if kit rows changed.
        /// </summary>
        private void ExecuteToolUpdates(ToolControlDatabase.ChangeLogging.LogInfo logInfo, List<UpdateCache> updatesToExecute)
        {
            var updater = new ToolUpdater(updatesToExecute.Select(uc => uc.ToolUpdate).ToList(), mUdfCache, false);
            var valErrors = updater.Validate(logInfo);
            if (valErrors.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.ToolChangeManager, valErrors);
            }
            updater.ManageUpdate(logInfo);
            if (updater.ToolsParentChildModified)
            {
                var dbToolsParentChild = new ToolControlDatabase.Update.ToolsParentChildDb(logInfo.DbConnection);
                dbToolsParentChild.RefreshAllTopParentIds();
            }
        }

        /// <summary>
        /// All pending updates this run produced, including phantom-tool ones, new-record and
        /// new-tool inserts, and updates for existing tools.
        /// </summary>
        public List<WcfPendingUpdate> ResultingPendingUpdates { get; private set; }
        /// <summary>
        /// New tools' pending updates join the new default tool ones and are inserted. Existing
        /// tools' updates join the kit-parent ones and go through UpdateForDevice. Both passed
        /// lists are extended in place.
        /// </summary>
        private void HandlePendingUpdates(DbConnection dbConnection, List<UpdateCache> executedUpdates, List<WcfPendingUpdate> pendingUpdatesToAdd, List<WcfPendingUpdate> pendingUpdatesToUpdate)
        {
            //Handle Add
            pendingUpdatesToAdd.AddRange(executedUpdates.Where(ute => ute.NewLocalTool).SelectMany(ute => CreateToolPendingUpdates(ute.ToolUpdate, ute.PreviousTool)));
            var dbPendingUpdates = new PendingUpdateDb(dbConnection);
            if (pendingUpdatesToAdd.Count > 0)
                dbPendingUpdates.Add(pendingUpdatesToAdd, "PendingUpdates");
            ResultingPendingUpdates.AddRange(pendingUpdatesToAdd);

            //Handle Update
            pendingUpdatesToUpdate.AddRange(executedUpdates.Where(ute => !ute.NewLocalTool).SelectMany(ute => CreateToolPendingUpdates(ute.ToolUpdate, ute.PreviousTool)));
            if (pendingUpdatesToUpdate.Count > 0)
                dbPendingUpdates.UpdateForDevice(pendingUpdatesToUpdate, DateTime.UtcNow);
            ResultingPendingUpdates.AddRange(pendingUpdatesToUpdate);
        }
        /// <summary>
        /// Emits one pending update per aspect the update sets. Example: a quantity-only change
        /// yields only UpdateToolQuantity, using ToolID because Tool is null. The device location
        /// comes from the stored tool, or from the new tool when there is none.
        /// </summary>
        private List<WcfPendingUpdate> CreateToolPendingUpdates(WcfToolUpdate toolUpdate, WcfToolUpdate previousTool)
        {
            var updates = new List<WcfPendingUpdate>();
            var toolId = toolUpdate.Tool?.ID ?? toolUpdate.ToolID;
            var timeUpdate = DateTime.UtcNow;
            int deviceLocationId = previousTool?.Tool.DeviceLocationID ?? toolUpdate.Tool.DeviceLocationID;
            if (toolUpdate.Tool != null)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.UpdateTool, toolId, deviceLocationId, timeUpdate));
            if (toolUpdate.UpdateIssuedTool)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.UpdateIssue, toolId, deviceLocationId, timeUpdate));
            if(toolUpdate.ToolMaintenances != null)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.UpdateToolMaintenance, toolId, deviceLocationId, timeUpdate));
            if (toolUpdate.ToolStatuses != null)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.UpdateToolStatus, toolId, deviceLocationId, timeUpdate));
            if (toolUpdate.QuantityUpdate != null)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.UpdateToolQuantity, toolId, deviceLocationId, timeUpdate));
            if (toolUpdate.PocketIdUpdate != null)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.UpdateToolPocketId, toolId, deviceLocationId, timeUpdate));
            if (toolUpdate.KitTools != null)
                updates.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolsParentChildUpdated, toolId, deviceLocationId, timeUpdate));
            return updates;
        }

    }
}
