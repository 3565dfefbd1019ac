/*
 * Applies a batch of master tool updates through one database connection, covering the master tool
 * row, its maintenances, kit template parent/child rows, quantity monitors, extra data and device
 * pending updates. Two flags decide the path: a service database logs events and queues pending
 * updates for active devices, while a device database clears tags and pushes kit template changes
 * to tool instances. Validate checks each update on its own, and ManageUpdate then writes them in
 * list order. ManageUpdate stores events in the event log as it goes and also keeps them in
 * RecordedEvents, so LogChanges returns nothing. GetMasterToolUpdate builds an update from stored
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    /// <summary>
    /// Handling all Master Tool updates
    /// </summary>
    public class MasterToolUpdater : IDbUpdateManager
    {
        #region Fields

        /// <summary>
        /// Updates given to the constructor; null means Validate and ManageUpdate do nothing and
        /// GetUpdateInfo reports "(Empty)".
        /// </summary>
        private readonly List<WcfMasterToolUpdate> mUpdateList;
        /// <summary>
        /// Stored master tool read before each update is applied; null means the id is new and the
        /// tool is inserted. Overwritten for every item, so after a batch it holds the state before
        /// the last update.
        /// </summary>
        private WcfMasterTool mPreviousItem;
        /// <summary>
        /// True on the service database, where event logging, pending updates and quantity monitors
        /// are handled; false enables tag clearing.
        /// </summary>
        private readonly bool mIsServiceDb;
        /// <summary>
        /// True when the constructor got a device location id; enables tool instance updates after
        /// kit template changes and master tool data writes on a device.
        /// </summary>
        private readonly bool mIsDeviceWithDb;
        /// <summary>
        /// Holds the quantity monitor updater of the last item that had monitors on the service
        /// database.
        /// </summary>
        private ToolQuantityMonitorUpdater mQtyMonitorUpdater;
        /// <summary>
        /// Filled on the first call to GetUserDefinedFields and reused for every later update in
        /// the batch.
        /// </summary>
        private List<WcfUserDefinedField> mUserDefinedFields;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// Prefers the cache provider and falls back to a query on the given connection only when
        /// no cache was supplied. The result is kept, so later calls ignore their connection
        /// argument; a null result is fetched again on the next call.
        /// </summary>
        private List<WcfUserDefinedField> GetUserDefinedFields(DbConnection dbConnection)
        {
            if (mUserDefinedFields == null)
            {
                if (mUdfCache != null)
                {
                    mUserDefinedFields = mUdfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool);
                }
                else
                {
                    mUserDefinedFields = new WcfUserDefinedFieldGetter(dbConnection).FilterByTargetTable(UserDefinedFieldTargets.MasterTool);
                }
            }

            return mUserDefinedFields;
        }

        /// <summary>
        /// Reads the master tool, its maintenances, the ids of all master tool UDFs, the kit
        /// template only for kit tools, and the data row only when includeData is set. Logs an
        /// error and returns null when no tool has this id. udfCache is used directly here, so it
        /// must not be null.
        /// </summary>
        public static WcfMasterToolUpdate GetMasterToolUpdate(int id, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, bool includeData = false)
        {
            WcfMasterTool mastTool = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(id);
            if (mastTool == null)
            {
                Log.Write(Log.Type.ERROR, "MasterTool id {0} does not exist for id = ", id);
                return null;
            }

            var update = new WcfMasterToolUpdate(mastTool, udfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool).Select(u => u.ID).ToArray())
            {
                MasterMaintenances = new MasterMaintenanceDb(dbConnection, true).GetListForMasterToolId(id).ToArray()
            };

            // Kit template rows are the parent/child rows whose parent is this tool.
            if (mastTool.IssueBehavior == IssueBehavior.Kit)
            {
                update.KitTemplate = new WcfMasterToolParentChildGetter(dbConnection).FilterByParentId(mastTool.Id).ToArray();
            }

            if (includeData)
            {
                update.MasterToolData = new WcfMasterToolDataGetter(dbConnection).GetByPrimaryKey(mastTool.Id);
            }

            return update;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// A non-null deviceDbLocationId marks a device with its own database; its value goes into
        /// the event info of tool change updates, otherwise -1 is kept.
        /// </summary>
        public MasterToolUpdater(List<WcfMasterToolUpdate> updates, int? deviceDbLocationId, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
        {
            mUpdateList = updates;
            mIsServiceDb = isServiceDb;
            mIsDeviceWithDb = deviceDbLocationId != null;
            mDeviceLocationId = deviceDbLocationId ?? -1;
            mUdfCache = udfCache;
        }

        #endregion

        #region IDBUpdateManager

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DB;
        /// <summary>
        /// Only read when mIsDeviceWithDb is true, so the -1 default never reaches a tool change
        /// update.
        /// </summary>
        private readonly int mDeviceLocationId = -1;

        public string GetUpdateType()
        {
            return "MasterToolUpdater";
        }
        /// <summary>
        /// One LogInfo line per update, joined by newlines.
        /// </summary>
        public string GetUpdateInfo()
        {
            if (mUpdateList == null)
            {
                return "(Empty)";
            }

            return string.Join("\n", mUpdateList.Select(u => u.LogInfo()));
        }

        /// <summary>
        /// Reflects only the last update handled by ManageUpdate; "(Empty)" before any run or when
        /// that update created a new tool.
        /// </summary>
        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>(); //events are logged within ManageUpdate
        }

        /// <summary>
        /// Collects every event written during ManageUpdate across all items; it is never cleared,
        /// so a second ManageUpdate call appends to it.
        /// </summary>
        private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;
        
        /// <summary>
        /// Errors from all updates are concatenated; an empty list when there are no updates.
        /// Nothing is written here, so callers can validate before ManageUpdate.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var validationErrors = new List<ValidationError>();
            if (mUpdateList != null)
            {
                foreach (var wcfMasterToolUpdate in mUpdateList)
                {
                    validationErrors.AddRange(WcfMasterToolUpdateValidator.Validate(wcfMasterToolUpdate, logInfo.DbConnection, mUdfCache, mIsServiceDb));
                }
            }

            return validationErrors;
        }
        
        /// <summary>
        /// For each item the order is tag clearing, master tool insert or update, maintenances, kit
        /// template, quantity monitors, data, then the master pending update and change log. The
        /// order matters: the deactivation branch rewrites fields of the update that the later
        /// blocks consume.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            if (mUpdateList == null)
            {
                return;
            }

            var masterToolDb = new MasterToolDb(logInfo.DbConnection, mIsServiceDb, mUdfCache);
            var updatesDb = new PendingUpdateDb(logInfo.DbConnection);
            var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
            // One timestamp shared by the data and master tool pending updates of every item; kit
            // template pending updates use logInfo.LogTime instead.
            var updateTime = DateTime.UtcNow;

            var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
            var masterToolDataDb = new MasterToolsDataDb(logInfo.DbConnection);
            var masterToolDataGetter = new WcfMasterToolDataGetter(logInfo.DbConnection);

            foreach (var update in mUpdateList)
            {
                if (!mIsServiceDb)
                {
                    //clear existing tags assigned
                    if (update.MasterTool?.Tag != null)
                    {
                        // Runs before the master tool row is added or updated, and only when the
                        // incoming tool carries a tag.
                        masterToolDb.ClearTagNotAssignedToMasterTool(update.MasterTool.Id, update.MasterTool.Tag);
                    }
                }

                // Read before any write for this item, so it can serve as the old state for change
                // logging.
                mPreviousItem = masterToolGetter.GetByPrimaryKey(update.Id);
                if (mPreviousItem == null)
                {
                    masterToolDb.Add(update.MasterTool);
                }
                else
                {
                    //manage deactivation
                    if (mPreviousItem.Deactivated == false
                        && update.MasterTool?.Deactivated == true)
                    {
                        // Only on the change from active to deactivated. Replacing maintenances,
                        // certifications and kit template with empty arrays makes the blocks below
                        // delete every existing maintenance and, for kit tools, every child row.
                        update.MasterTool.IssueVerify = null;
                        update.MasterTool.ReturnVerify = null;
                        update.MasterMaintenances = new WcfMasterMaintenance[] { };
                        update.Certifications = new int[] { };
                        update.KitTemplate = new WcfMasterToolParentChild[] { };

                        var masterToolParentChildGetter = new WcfMasterToolParentChildGetter(logInfo.DbConnection);

                        // Rows where this tool is a child of other kits are logged as removed and
                        // then deleted, so a deactivated tool leaves every kit.
                        var masterKitTemplates = masterToolParentChildGetter.FilterByChildId(update.Id);
                        foreach (var kitTemplate in masterKitTemplates)
                        {
                            mRecordedEvents.Add(MasterToolParentChildLogBuilder.Removed(logInfo.LogTime, logInfo.EmployeeId, kitTemplate.ParentId, kitTemplate.ChildId, kitTemplate.LocationGenericsId));
                        }
                        var parentChildDb = new MasterToolsParentChildDb(logInfo.DbConnection);
                        parentChildDb.DeleteByChildId(update.Id);

                        // The monitors are marked deleted and stored back on the update, so the
                        // quantity monitor block below applies them.
                        var qtyMons = new ToolQuantityMonitorsDb(logInfo.DbConnection).GetListOfAllForLocation(EventLog.ROOT_LOCATION_ID, update.Id);

                        qtyMons.ForEach(qm => qm.Delete());

                        // These deletions are applied only on the service database, because the
                        // quantity monitor block requires mIsServiceDb.
                        update.ToolQuantityMonitors = qtyMons.ToArray();

                        masterToolDb.Update(update.MasterTool);
                        // The maintenance, kit template, quantity monitor, data and master
                        // pending-update steps below still run for this item.
                    }
                    else if (update.MasterTool != null)
                    {
                        // Also covers reactivation and ordinary edits. With a null MasterTool the
                        // stored row is left untouched, but the blocks below still run.
                        masterToolDb.Update(update.MasterTool);
                    }
                }

                //Maintenance
                if (update.MasterMaintenances != null)
                {
                    // Maintenances are matched by id. Example: stored ids {1, 2} and incoming {2,
                    // 3} delete 1, add 3 and update 2. A null list leaves maintenances alone; an
                    // empty list deletes them all.
                    var maintenanceDb = new MasterMaintenanceDb(logInfo.DbConnection, mIsServiceDb);
                    var toolMaintDb = new ToolMaintenanceDb(logInfo.DbConnection, false);
                    var evtLogs = new List<WcfEventLog>();
                    var existingMaints = maintenanceDb.GetListForMasterToolId(update.Id);
                    foreach (var existingMaint in existingMaints.Where(em => update.MasterMaintenances.All(m => m.Id != em.Id)))
                    {
                        // Instance maintenance rows of this master maintenance are removed before
                        // the master row itself.
                        toolMaintDb.DeleteForToolInstances(existingMaint.Id);
                        if (mIsServiceDb)
                        {
                            evtLogs.Add(MasterMaintenanceLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, update.Id, $"{existingMaint.CustomText}"));
                        }
                        maintenanceDb.Delete(existingMaint);
                    }

                    foreach (var newMaint in update.MasterMaintenances.Where(m => existingMaints.All(em => em.Id != m.Id)))
                    {
                        // Ties each new maintenance to this master tool, whatever MasterToolId it
                        // arrived with.
                        newMaint.MasterToolId = update.Id;

                        if (mIsServiceDb)
                        {
                            evtLogs.AddRange(MasterMaintenanceChangeLogger.LogChanges(newMaint, null, logInfo, mIsServiceDb));
                        }

                        maintenanceDb.Add(newMaint);
                        // Instance rows are created for all instances of the master tool only
                        // after the master row has been added.
                        toolMaintDb.AddForAllMasterToolInstances(newMaint.ConvertToNewToolMaintenance(-1), newMaint.MasterToolId);
                    }

                    foreach (var maintUpdate in update.MasterMaintenances.Where(m => existingMaints.Any(em => m.Id == em.Id)))
                    {
                        if (mIsServiceDb)
                        {
                            // The stored maintenance with the same id is the old state for the
                            // diff.
                            evtLogs.AddRange(MasterMaintenanceChangeLogger.LogChanges(maintUpdate, existingMaints.First(em => em.Id == maintUpdate.Id), logInfo, mIsServiceDb));
                        }
                        maintenanceDb.Update(maintUpdate);
                        // Only the warning days are pushed to instance rows; other changed fields
                        // stay on the master row.
                        toolMaintDb.UpdateWarningDateForAllMasterMaintInstances(maintUpdate.WarningDays, maintUpdate.Id);
                    }

                    if (mIsServiceDb)
                    {
                        // Maintenance events are built, written and recorded only on the service
                        // database.
                        var maintEventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        foreach (var evtLog in evtLogs)
                        {
                            maintEventLogDb.AddEventLog(evtLog);
                        }

                        mRecordedEvents.AddRange(evtLogs);
                    }
                }

                var _ = update.Certifications;

                //KitTemplates
                if (update.KitTemplate != null)
                {
                    // Uses the incoming issue behavior, else the stored one; a template sent for a
                    // non-kit tool is ignored, as it is for a new tool with no MasterTool.
                    var issueBehavior = update.MasterTool?.IssueBehavior ?? mPreviousItem?.IssueBehavior;
                    const IssueBehavior issueBehaviorToCheck = IssueBehavior.Kit;
                    if (issueBehavior == issueBehaviorToCheck)
                    {
                        var masterToolParentChildDb = new MasterToolsParentChildDb(logInfo.DbConnection);
                        foreach (var kitTool in update.KitTemplate)
                        {
                            // Every incoming row is re-parented to this tool, whatever ParentId it
                            // carried.
                            kitTool.ParentId = update.Id;
                        }
                        if (mIsServiceDb)
                        {
                            var evtLogs = new List<WcfEventLog>();
                            var existingKitTools = new WcfMasterToolParentChildGetter(logInfo.DbConnection).FilterByParentId(update.Id);

                            // Stored rows that every incoming row reports as unique against are
                            // logged as removed. Each incoming row is then diffed against the
                            // first stored row it is not unique against, or null when it is new.
                            // These reads must come before the delete below.
                            foreach (var extraKitTempaltes in existingKitTools.Where(ot => update.KitTemplate.All(nt => nt.IsUnique(ot))).ToList())
                            {
                                evtLogs.Add(MasterToolParentChildLogBuilder.Removed(logInfo.LogTime, logInfo.EmployeeId, extraKitTempaltes.ParentId, extraKitTempaltes.ChildId, extraKitTempaltes.LocationGenericsId));
                            }

                            foreach (var kitTool in update.KitTemplate)
                            {
                                evtLogs.AddRange(MasterToolParentChildChangeLogger.LogChanges(kitTool, existingKitTools.FirstOrDefault(ot => !ot.IsUnique(kitTool)), logInfo));
                            }
                            foreach (var log in evtLogs)
                            {
                                eventLogDb.AddEventLog(log);
                            }

                            mRecordedEvents.AddRange(evtLogs);
                        }

                        // Replace-all: every row for this parent is deleted and the incoming list
                        // inserted, so an empty template clears the kit.
                        masterToolParentChildDb.DeleteByParentId(update.Id);
                        masterToolParentChildDb.Add(update.KitTemplate.ToList());

                        if (mIsDeviceWithDb)
                        {
                            //update tools
                            var toolsDb = new ToolsDb(logInfo.DbConnection, false);

                            // A change update is built for every active tool of this master tool,
                            // so the instances follow the new template.
                            var toolChangeUpdate = new ToolChangeUpdater(toolsDb.GetActiveIdForMasterToolId(update.Id)
                                .Select(id => new WcfToolChangeUpdate(id)).ToList(),
                                new EventLogInfo { DeviceLocationId = mDeviceLocationId },
                                mUdfCache);

                            toolChangeUpdate.ManageUpdate(logInfo);

                            //log changes
                            var evtLogs = toolChangeUpdate.LogChanges(logInfo);
                            // Events from the tool change updater's LogChanges are written here;
                            // its own RecordedEvents are only collected, not written again.
                            foreach (var log in evtLogs)
                            {
                                eventLogDb.AddEventLog(log);
                            }

                            mRecordedEvents.AddRange(evtLogs);
                            mRecordedEvents.AddRange(toolChangeUpdate.RecordedEvents);
                        }

                        if (mIsServiceDb)
                        {
                            //create pending updates for all
                            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                            // Active devices get a parent/child pending update stamped with
                            // logInfo.LogTime.
                            pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MASTER_TOOL_PARENT_CHILD, update.Id, logInfo.LogTime));
                        }
                    }
                }

                //Qty Mon
                if (update.ToolQuantityMonitors != null && mIsServiceDb)
                {
                    // A new updater is made for each item; pending updates are created before its
                    // events are logged.
                    mQtyMonitorUpdater = new ToolQuantityMonitorUpdater(update.ToolQuantityMonitors);
                    mQtyMonitorUpdater.ManageUpdate(logInfo);
                    mQtyMonitorUpdater.CreatePendingUpdates(logInfo);
                    var evtLogs = mQtyMonitorUpdater.LogChanges(logInfo);
                    foreach (var log in evtLogs)
                    {
                        eventLogDb.AddEventLog(log);
                    }

                    mRecordedEvents.AddRange(evtLogs);
                }

                //Data
                if (update.MasterToolData != null)
                {
                    if (mIsServiceDb || mIsDeviceWithDb)
                    {
                        // A new master tool's data row takes the tool's id; for existing tools the
                        // incoming MasterToolId is kept.
                        if (mPreviousItem == null)
                        {
                            update.MasterToolData.MasterToolId = update.Id;
                        }

                        // Read before writing, it picks Add or Update and is the old state for the
                        // change log.
                        WcfMasterToolData existingData = masterToolDataGetter.GetByPrimaryKey(update.Id);
                        if (update.MasterToolData.AllValuesEmpty)
                        {
                            // A data row whose values are all empty is deleted rather than stored.
                            masterToolDataDb.Delete(update.Id);
                        }
                        else
                        {
                            if (existingData == null)
                            {
                                masterToolDataDb.Add(update.MasterToolData);
                            }
                            else
                            {
                                masterToolDataDb.Update(update.MasterToolData);
                            }
                        }

                        if (mIsServiceDb)
                        {
                            // Pending updates and change logs for data happen only on the service
                            // database; a device database writes the data without logging.
                            updatesDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MASTER_TOOL_DATA, update.Id, updateTime));
                            var evtLogs = MasterToolsDataChangeLogger.LogChanges(update.MasterToolData, existingData, logInfo);
                            evtLogs.ForEach(log => eventLogDb.AddEventLog(log));
                            mRecordedEvents.AddRange(evtLogs);
                        }
                    }
                }

                //Master 
                if (mIsServiceDb)
                {
                    // Every item on the service database queues a master tool pending update for
                    // active devices, even when only sub-items changed.
                    updatesDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MASTER_TOOL, update.Id, updateTime));

                    if (update.MasterTool != null)
                    {
                        // Diffed against the stored state read at the start of this item, which is
                        // null for a new tool, using the cached UDF list.
                        var evtLogs = MasterToolChangeLogger.LogChanges(update.MasterTool, mPreviousItem, logInfo, GetUserDefinedFields(logInfo.DbConnection));
                        foreach (var log in evtLogs)
                        {
                            eventLogDb.AddEventLog(log);
                        }

                        mRecordedEvents.AddRange(evtLogs);
                    }
                }
            }
        }

        #endregion
    }
}
