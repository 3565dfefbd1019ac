/*
 * Applies one location update to the database and gathers event-log entries describing what
 * changed. A caller builds it with the update, optionally calls Validate, then calls ManageUpdate,
 * which adds or updates the location row, strips related data when the location is first
 * deactivated, reparents it in the location tree, and then writes contact, configuration, profile,
 * audit type, quantity monitor and favorite changes. LogChanges must come after ManageUpdate,
 * because it reads the previous location, previous config, tool and favorite logs and quantity
 * monitor updater that ManageUpdate leaves in fields. Most steps branch on whether this runs
 * against the service database, which alone writes some events immediately and queues pending
 * updates for active devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDatabase.UpdateManagers
{
    public class LocationUpdater : IDbUpdateManager
    {
        /// <summary>
        /// The incoming update. ManageUpdate overwrites several of its members during deactivation
        /// (Configuration, profiles, audit type ids, ContactId, favorites, quantity monitors) so
        /// that the generic steps later in the same method carry out those removals.
        /// </summary>
        private readonly WcfLocationUpdate mUpdate;
        /// <summary>
        /// Tool event logs built while ManageUpdate clears pocket ids or deactivates tools;
        /// LogChanges returns them and UpdatedToolIds is derived from them.
        /// </summary>
        private readonly List<WcfEventLog> mModifiedToolLogs = new List<WcfEventLog>();


        /// <summary>
        /// Favorite change logs built during ManageUpdate, both for favorites removed by
        /// deactivation and for favorite list changes; only filled on the service database.
        /// </summary>
        private readonly List<WcfEventLog> mModifiedLocationFavoritesLogs = new List<WcfEventLog>();
        /// <summary>
        /// Stored location as read before any write in ManageUpdate; stays null for a new location,
        /// so GetPreviousInfo reports "(Empty)" and LogChanges compares against nothing.
        /// </summary>
        private WcfLocation mPreviousItem;
        /// <summary>
        /// Stored configuration, read only when the update carries a configuration; null if none
        /// was stored.
        /// </summary>
        private WcfConfig mPreviousConfig;
        /// <summary>
        /// True against the service database: enables immediate event logging and pending updates,
        /// and skips the tag and unique-field clearing done on other databases.
        /// </summary>
        private readonly bool mIsServiceDb;
        private readonly bool mIsDevice;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Created only when the service database applies quantity monitors; LogChanges adds its
        /// logs only when it is set.
        /// </summary>
        private ToolQuantityMonitorUpdater mQtyMonitorUpdater;
        private int? mLocationParentId;
        /// <summary>
        /// Reads the logging parent of the updated location once and caches it for the life of the
        /// instance. It is not refreshed, so when it is first read during deactivation (tool logs)
        /// the same value is reused by the favorites step and LogChanges, even after a reparent
        /// later in ManageUpdate.
        /// </summary>
        private int GetLocationParentId(System.Data.Common.DbConnection dbConnection)
        {
            if (!mLocationParentId.HasValue)
            {
                mLocationParentId = new LocationTreeDb(dbConnection).GetParentLocationLoggingForLocationId(mUpdate.Location.Id);
            }
            return mLocationParentId.Value;
        }


        /// <summary>
        /// Events produced inside ManageUpdate from notification deletions, employee and group
        /// migrations, parent changes and profile and audit type updates; the notification and
        /// parent-change events are written to the event log here as well.
        /// </summary>
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// Distinct so a tool that received more than one log entry is listed once.
        /// </summary>
        public List<int> UpdatedToolIds => mModifiedToolLogs.Select(t => t.ID).Distinct().ToList();

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationUpdater;

        public LocationUpdater(WcfLocationUpdate update, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache, bool isDevice = false)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
            mIsDevice = isDevice;
            mUdfCache = udfCache;
        }

        public string GetUpdateType()
        {
            return "LocationUpdater";
        }

        public string GetUpdateInfo()
        {
            // Both info methods fall back to "(Empty)" when the object is null.
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        /// <summary>
        /// Builds the full change list in a fixed order: location fields, configuration (only if
        /// the update has one), tool logs, quantity monitor logs, then favorite logs. After a
        /// deactivation the configuration is the Delete marker set in ManageUpdate, so the config
        /// logger compares it with the removed stored config.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            var parentLocationId = GetLocationParentId(logInfo.DbConnection);
            var logs = LocationChangeLogger.LogChanges(mUpdate.Location, mPreviousItem, parentLocationId, logInfo);
            if (mUpdate.Configuration != null)
            {
                logs.AddRange(ConfigChangeLogger.LogChanges(mUpdate.Configuration, mPreviousConfig, logInfo, mUpdate.Location.Id, parentLocationId));
            }

            logs.AddRange(mModifiedToolLogs);

            if (mQtyMonitorUpdater != null)
            {
                logs.AddRange(mQtyMonitorUpdater.LogChanges(logInfo));
            }

            logs.AddRange(mModifiedLocationFavoritesLogs);

            return logs;
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // Validation is delegated entirely to the update validator and reads none of the state
            // that ManageUpdate fills.
            return WcfLocationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb, false);
        }

        /// <summary>
        /// Steps run in a set order: clear conflicting unique fields, read the previous row, add or
        /// update (with deactivation cleanup), reparent, then contact, config, profiles, audit
        /// types, quantity monitors and favorites. Deactivation cleanup rewrites fields of mUpdate
        /// that these later steps consume, so they must stay after it.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            // All helpers share the caller's connection, so every write here goes through the same
            // connection the caller supplied.
            var db = new LocationDb(logInfo.DbConnection, mIsServiceDb);
            var locationGetter = new WcfLocationGetter(logInfo.DbConnection);
            var locTreeDb = new LocationTreeDb(logInfo.DbConnection);

            // Runs before the previous row is read, so conflicting values held by other locations
            // are cleared before this location is written.
            if (!mIsServiceDb)
            {
                //The location may have been deleted and re-added.  Because of this the server may already have an
                //entry for the id, tag or unique fields assigned to a different location id.  So we want to update
                //these fields - which must be unique - to be empty at all other locations.
                if (mUpdate.Location.Tag != null)
                {
                    db.ClearTagNotAssignedToLocation(mUpdate.Location.Id, mUpdate.Location.Tag);
                }
                db.ClearUniqueFieldsNotAssignedToId(mUpdate.Location.Id, mUpdate.Location.CustomerId);
            }

            // A null result means the location is new and takes the add path; otherwise the stored
            // copy is kept for logging and for detecting state transitions.
            mPreviousItem = locationGetter.GetByPrimaryKey(mUpdate.Location.Id);
            if (mPreviousItem == null)
            {
                // For a new location the configuration is pointed at the location id before the
                // config step writes it, and the location gets its self-relation in the tree
                // before any reparenting below.
                db.Add(mUpdate.Location);
                if (mUpdate.Configuration != null)
                {
                    mUpdate.Configuration.LocationId = mUpdate.Location.Id;
                }
                locTreeDb.AddSelfRelation(mUpdate.Location.Id);
            }
            else
            {
                // The cleanup block below runs only on the transition from active to deactivated;
                // a repeated deactivated update skips it, while the tool deactivation flag at the
                // end of this branch is honored either way.
                if (mUpdate.Location.Deactivated)
                {
                    if (!mPreviousItem.Deactivated)
                    {
                        //Need to remove static locations that are associated with all device types; which are device configs, employee profiles, group profiles, audit report location filter and tool qty monitors.
                        mUpdate.Configuration = new WcfConfig { LocationId = mUpdate.Location.Id, Delete = true };
                        // Empty lists rather than null make the profile and audit type steps
                        // further down run with empty sets for this location.
                        mUpdate.EmployeeProfiles = new List<WcfProfileRelation>(0);
                        mUpdate.GroupProfiles = new List<WcfProfileRelation>(0);
                        mUpdate.AuditTypeIds = new List<int>(0);
                        if (mPreviousItem.ContactId.HasValue)
                        {
                            // Id2 of -1 is the same value the contact step below writes when
                            // ContactId is null; setting ContactId to null next also makes that
                            // step see a change from the stored contact.
                            new LocationsContactsDb(logInfo.DbConnection).Add(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = -1 });
                        }
                        mUpdate.Location.ContactId = null;

                        // Deactivate all notifications for this location (if any exist) for any domain.
                        var deletedNotifications = new NotificationsDb(logInfo.DbConnection, mIsServiceDb).DeleteForLocation(mUpdate.Location.Id, mIsServiceDb);
                        // Notifications are deleted on both databases, but change logs are built
                        // and written only on the service database.
                        if (deletedNotifications.Count > 0 && mIsServiceDb)
                        {
                            var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                            foreach (var note in deletedNotifications)
                            {
                                var logs = ChangeLogging.NotificationChangeLogger.LogChanges(note, null, logInfo);
                                foreach (var log in logs)
                                {
                                    eventLogDb.AddEventLog(log);
                                }
                                RecordedEvents.AddRange(logs);
                            }
                        }

                        // If the location was owned by a deactivated device, deactivate the tool associated with the
                        // device. Device must already be deactivated to be owned by the device for this location.
                        // Device foreign key takes care of cascading the deactivation down to the scan pens.
                        var deviceGetter = new WcfDeviceGetter(logInfo.DbConnection);
                        // Finds a device whose inventory location is this location; the following
                        // steps only apply when such a device is linked to a tool.
                        var deviceLink = deviceGetter.GetByInventoryLocationId(mUpdate.Location.Id);
                        if (deviceLink != null)
                        {
                            if (deviceLink.ToolId.HasValue)
                            {
                                var toolGetter = new WcfToolGetter(logInfo.DbConnection);
                                var tool = toolGetter.GetByPrimaryKey(deviceLink.ToolId.Value);
                                if (tool != null)
                                {
                                    tool.Deactivated = true;
                                    // The tool is deactivated through ToolUpdater so its own
                                    // update logic runs rather than a direct row write.
                                    new ToolUpdater(new WcfToolUpdate { ToolID = tool.ID, Tool = tool }, mUdfCache, mIsServiceDb).ManageUpdate(logInfo);
                                }
                                // Tools sitting in pockets at the device's location get their
                                // PocketID cleared. Each log is built before PocketID is set to
                                // null so it records the old pocket id changing to null.
                                var inPockets = toolGetter.FilterByDeviceLocationId(deviceLink.InventoryLocationId)
                                                        .Where(t => t.PocketID.HasValue)
                                                        .ToList();
                                inPockets.ForEach(t =>
                                {
                                    mModifiedToolLogs.Add(ToolLogBuilder.PocketIdChanged(logInfo.LogTime, logInfo.EmployeeId, t.ID, t.PocketID, null, t.HomeLocationID, GetLocationParentId(logInfo.DbConnection), null, deviceLink.InventoryLocationId));
                                    t.PocketID = null;
                                    new ToolUpdater(new WcfToolUpdate { ToolID = t.ID, Tool = t }, mUdfCache, mIsServiceDb).ManageUpdate(logInfo);
                                });
                            }
                        }

                        // Remove all scheduled reports at and below this location
                        var schedDb = new ScheduledReportDb(logInfo.DbConnection, mIsServiceDb);
                        // Runs on both databases; only the location id is passed.
                        schedDb.DeleteForLocationId(mUpdate.Location.Id);


                        //Delete the location favorite entry for the given location Ids
                        mUpdate.LocationFavoriteIds = null;
                        // Favorites relate Id1, the location owning the favorite, to Id2, the
                        // favorited location, as the add and delete calls at the end of
                        // ManageUpdate show. LocationFavoriteIds is nulled above so the favorites
                        // step at the end is skipped for this update.
                        var favoritesGetter = new WcfLocationsFavoritesGetter(logInfo.DbConnection);
                        var favorites = favoritesGetter.GetAll();

                        var decativatedLocFav = favorites.Where(fav => fav.Id1 == mUpdate.Location.Id).ToList();
                        var locFavDb = new LocationsFavoritesDb(logInfo.DbConnection);
                        // The delete for favorites owned by this location is issued only when at
                        // least one exists.
                        if (decativatedLocFav.Count > 0)
                        {
                            locFavDb.Delete(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = -1 });
                        }

                        //Delete the indexing location favorite entry for the given location Ids
                        if (!mIsDevice)
                        {
                            // Favorites held by other locations that point at this one. On the
                            // service database each owning location and this location get a
                            // Location pending update, and one deletion log is built per removed
                            // favorite using that owner's logging parent.
                            var deactivatedIndexLocFavs = favorites.Where(fav => fav.Id2 == mUpdate.Location.Id).ToList();
                            if (deactivatedIndexLocFavs.Count > 0)
                            {
                                locFavDb.Delete(new WcfIdRelation { Id1 = -1, Id2 = mUpdate.Location.Id });
                                if (mIsServiceDb)
                                {
                                    var pendUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                                    deactivatedIndexLocFavs.ForEach(fav => pendUpdateDb.UpdateForActiveDevices(
                                        new WcfPendingUpdate(PendingUpdateTypes.Location, fav.Id1, logInfo.LogTime)));
                                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new
                                        WcfPendingUpdate(PendingUpdateTypes.Location, mUpdate.Location.Id,
                                            logInfo.LogTime));
                                    //Log deletion event
                                    mModifiedLocationFavoritesLogs.AddRange(deactivatedIndexLocFavs.Select(fav =>
                                        LocationsFavoritesLogBuilder.Deleted(logInfo.EmployeeId, fav.Id1,
                                            locTreeDb.GetParentLocationLoggingForLocationId(fav.Id1), fav.Id2,
                                            logInfo.LogTime)));
                                }
                            }
                        }

                        // Migrate employees and groups

                        if (!mPreviousItem.LocationType.IsLeafOnly())
                        {
                            if (mPreviousItem.LocationType == LocationTypes.OrgLocation)
                            {
                                locTreeDb.MoveChildrenUpOneLevel(mUpdate.Location.Id);
                            }
                            if (!mIsDevice)
                            {
                                var parentWcfLoc = locationGetter.GetByChildLocationId(mUpdate.Location.Id);
                                int newHomeId = parentWcfLoc.Id;
                                if (mIsServiceDb)
                                {
                                    // On the service database the migration returns events, which
                                    // are recorded, and a ShownHomeLocation pending update is
                                    // queued for active devices.
                                    RecordedEvents.AddRange(new EmployeeDb(logInfo).MigrateEmployeeHomeLocations(mUpdate.Location.Id, newHomeId));
                                    RecordedEvents.AddRange(new GroupDb(logInfo).MigrateGroupHomeLocations(mUpdate.Location.Id, newHomeId));
                                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(
                                        new WcfPendingUpdate(PendingUpdateTypes.ShownHomeLocation, 1, logInfo.LogTime));
                                }
                                else
                                {
                                    new EmployeeDb(logInfo.DbConnection, mIsServiceDb).MigrateEmployeeHomeLocations(mUpdate.Location.Id, newHomeId);
                                    new GroupDb(logInfo.DbConnection, mIsServiceDb).MigrateGroupHomeLocations(mUpdate.Location.Id, newHomeId);
                                }
                            }
                        }

                        // remove the tool quantity monitors for this location
                        var existingQtyMonitorsDb = new ToolQuantityMonitorsDb(logInfo.DbConnection);
                        // The Where keeps only monitors whose own LocationID equals this location,
                        // dropping any other entries the query returned.
                        var existingQtyMonitorsAtLocation = existingQtyMonitorsDb.GetListOfAllForLocation(mUpdate.Location.Id).Where(qm => qm.LocationID == mUpdate.Location.Id).ToList();
                        existingQtyMonitorsAtLocation.ForEach(qm => qm.Delete());
                        // The monitors marked for deletion replace the update's list so the
                        // quantity monitor step below deletes them; that step runs only on the
                        // service database.
                        mUpdate.ToolQuantityMonitors = existingQtyMonitorsAtLocation.ToArray();


                    }

                    // Every tool at this location is deactivated through ToolUpdater and gets a
                    // deactivation log using the cached logging parent.
                    if (mUpdate.DeactivateToolsOfDeactivatedDevice)
                    {
                        //For extract updates we may receive a deactivated device.  Along with the device is a bool to say to deactivate all tools associated to the device
                        var toolGetter = new WcfToolGetter(logInfo.DbConnection);
                        toolGetter.FilterByLocationId(mUpdate.Location.Id).ForEach(t =>
                        {
                            t.Deactivated = true;
                            new ToolUpdater(new WcfToolUpdate { ToolID = t.ID, Tool = t }, mUdfCache, mIsServiceDb).ManageUpdate(logInfo);
                            mModifiedToolLogs.Add(ToolLogBuilder.Deactivated(logInfo.LogTime, logInfo.EmployeeId, t.ID, t.HomeLocationID, GetLocationParentId(logInfo.DbConnection)));
                        });
                    }
                }
                // Every existing location is written here, deactivated or not, including the
                // ContactId cleared during deactivation.
                db.Update(mUpdate.Location);
            }


            // Reparenting happens only when a ParentId is supplied and differs from the current
            // parent; when there is no current parent (null), any supplied ParentId counts as
            // different.
            if (mUpdate.ParentId.HasValue)
            {
                var parent = locationGetter.GetByChildLocationId(mUpdate.Location.Id)?.Id;
                if (mUpdate.ParentId.Value != parent)
                {
                    // On the service database nothing is inserted for a missing parent; on other
                    // databases a placeholder org location is created so the tree move has a
                    // target.
                    if (locationGetter.GetByPrimaryKey(mUpdate.ParentId.Value) == null)
                    {
                        HandleMissingLocationTreeParentReference(db, locTreeDb, mUpdate.ParentId.Value);
                    }
                    bool locationIsLeaf = mUpdate.Location.LocationType.IsLeafOnly();

                    // For a device location the tool linked to the device gets the new parent as
                    // its home location, written straight through ToolsDb, so no tool change logs
                    // come from this step.
                    if (mUpdate.Location.LocationType.IsDevice())
                    {
                        //update device table to match device parent
                        var deviceGetter = new WcfDeviceGetter(logInfo.DbConnection);
                        var device = deviceGetter.GetByInventoryLocationId(mUpdate.Location.Id);
                        int? toolId = device?.ToolId;
                        if (toolId.HasValue)
                        {
                            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
                            var tool = toolGetter.GetByPrimaryKey(toolId.Value);
                            if (tool != null)
                            {
                                tool.HomeLocationID = mUpdate.ParentId.Value;
                                new ToolsDb(logInfo.DbConnection, mIsServiceDb).Update(tool);
                            }
                        }
                        else if (mIsServiceDb)
                        {
                            Log.Write(Log.Type.ERROR, $"Expected device to have tool id entry on the service and it did not");
                        }
                    }

                    // Leaf-only types move alone; other types move with their whole subtree.
                    if (locationIsLeaf)
                    {
                        locTreeDb.MoveLeaf(mUpdate.Location.Id, mUpdate.ParentId.Value);
                    }
                    else
                    {
                        // On a device, non-leaf moves are skipped entirely. Otherwise four checks
                        // must pass in order before the subtree moves: no cycle, parent exists,
                        // parent active, and parent type allowed for this location's stored type;
                        // each failure throws ArgumentException after the earlier writes in this
                        // method.
                        if (!mIsDevice)
                        {
                            if (locTreeDb.IsNewParentCircularReference(mUpdate.Location.Id, mUpdate.ParentId.Value))
                            {
                                // nameof yields just "ParentId" as the parameter name.
                                throw new ArgumentException("Cannot create circular reference in location tree",
                                    nameof(mUpdate.ParentId));
                            }
                            var newParent = locationGetter.GetByPrimaryKey(mUpdate.ParentId.Value);
                            if (newParent == null)
                            {
                                throw new ArgumentException("Requested parent id does not exist");
                            }
                            if (newParent.Deactivated)
                            {
                                throw new ArgumentException("Requested parent is deactivated");
                            }

                            // Reread so the type check uses the row just written by db.Update or
                            // db.Add.
                            var thisLoc = locationGetter.GetByPrimaryKey(mUpdate.Location.Id);
                            if (!thisLoc.LocationType.IsParentTypeValid(newParent.LocationType))
                            {
                                throw new ArgumentException(
                                    $"Requested parent type {newParent.LocationType} is not valid parent for child type {thisLoc.LocationType}");
                            }
                            locTreeDb.MoveSubTree(mUpdate.Location.Id, mUpdate.ParentId.Value);
                        }
                    }
                    if (mIsServiceDb)
                    {
                        // A non-leaf move can change which home locations are shown, so active
                        // devices get a ShownHomeLocation pending update.
                        if (!locationIsLeaf)
                        {
                            new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(
                                new WcfPendingUpdate(PendingUpdateTypes.ShownHomeLocation, 1, logInfo.LogTime));
                        }

                        var eventDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);

                        // A ParentRemoved event is written only when an old parent existed, then a
                        // ParentAdded event always; both go to RecordedEvents and straight to the
                        // event log.
                        if (parent != null)
                        {
                            var parentEvent = LocationLogBuilder.ParentRemoved(logInfo.LogTime, logInfo.EmployeeId,
                                mUpdate.Location.Id, parent.Value, 1);
                            RecordedEvents.Add(parentEvent);
                            eventDb.AddEventLog(parentEvent);
                        }

                        var thisEvent = LocationLogBuilder.ParentAdded(logInfo.LogTime, logInfo.EmployeeId,
                            mUpdate.Location.Id, mUpdate.ParentId.Value, 1);
                        RecordedEvents.Add(thisEvent);
                        eventDb.AddEventLog(thisEvent);
                    }
                }
            }

            // For a new location mPreviousItem is null, so the step runs only when the new
            // ContactId is set. Example: stored contact 12, update null gives a change and a
            // relation with Id2 = -1.
            if (mPreviousItem?.ContactId != mUpdate.Location.ContactId)
            {
                bool addRelation = true;
                // Outside the service database the relation is added only if the contact exists in
                // the local employee table; a null ContactId leaves addRelation true.
                if (!mIsServiceDb)
                {
                    if (mUpdate.Location.ContactId.HasValue)
                    {
                        var emplDb = new EmployeeDb(logInfo.DbConnection, mIsServiceDb);
                        var contact = emplDb.GetById(mUpdate.Location.ContactId.Value);
                        addRelation = contact != null;
                    }
                }
                if (addRelation)
                {
                    new LocationsContactsDb(logInfo.DbConnection).Add(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = mUpdate.Location.ContactId ?? -1 });
                }
                if (mIsServiceDb)
                {
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(
                        new WcfPendingUpdate(PendingUpdateTypes.LocationContact, mUpdate.Location.Id, logInfo.LogTime));
                }
            }

            if (mUpdate.Configuration != null)
            {
                var configDb = new ConfigDb(logInfo.DbConnection);
                // Read before the write so LogChanges can compare against the stored
                // configuration. The Delete flag takes priority; otherwise the config is added
                // when none was stored and updated when one was.
                mPreviousConfig = new WcfConfigGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Location.Id);
                if (mUpdate.Configuration.Delete)
                {
                    configDb.Delete(mUpdate.Location.Id);
                }
                else if (mPreviousConfig == null)
                {
                    configDb.Add(mUpdate.Configuration);
                }
                else
                {
                    configDb.Update(mUpdate.Configuration);
                }
            }

            // A null list leaves employee profiles untouched. The service database uses the
            // LogInfo constructor and the returned events are recorded.
            if (mUpdate.EmployeeProfiles != null)
            {
                EmployeeLocationProfilesDb profilesDb = mIsServiceDb
                    ? new EmployeeLocationProfilesDb(logInfo)
                    : new EmployeeLocationProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(profilesDb.UpdateEmployeeProfilesForLocation(mUpdate.Location.Id, mUpdate.EmployeeProfiles.ToArray()));
            }

            // Same pattern as employee profiles: null means untouched, and returned events are
            // recorded.
            if (mUpdate.GroupProfiles != null)
            {
                GroupsLocationsProfilesDb profilesDb = mIsServiceDb
                    ? new GroupsLocationsProfilesDb(logInfo)
                    : new GroupsLocationsProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(profilesDb.UpdateGroupProfilesForLocation(mUpdate.Location.Id, mUpdate.GroupProfiles.ToArray()));
            }

            // Same pattern for audit types; the empty list set during deactivation still runs this
            // step.
            if (mUpdate.AuditTypeIds != null)
            {
                AuditTypesLocationsDb reportsDb = mIsServiceDb
                    ? new AuditTypesLocationsDb(logInfo)
                    : new AuditTypesLocationsDb(logInfo.DbConnection);
                RecordedEvents.AddRange(reportsDb.UpdateAuditTypesForLocation(mUpdate.Location.Id, mUpdate.AuditTypeIds.ToArray()));
            }

            // Applied only on the service database; the updater is kept so LogChanges can add its
            // logs, and it queues its own pending updates.
            if (mUpdate.ToolQuantityMonitors != null && mIsServiceDb)
            {
                mQtyMonitorUpdater = new ToolQuantityMonitorUpdater(mUpdate.ToolQuantityMonitors);
                mQtyMonitorUpdater.ManageUpdate(logInfo);
                mQtyMonitorUpdater.CreatePendingUpdates(logInfo);
            }

            // Synchronizes stored favorites to the requested list. Example: stored [3, 5] and
            // requested [5, 7] delete 3 and add 7. Logs are built from the stored ids before
            // either change is written.
            if (mUpdate.LocationFavoriteIds != null)
            {
                //Get all favorites for this locationId
                var favoritesGetter = new WcfLocationsFavoritesGetter(logInfo.DbConnection);
                var favorites = favoritesGetter.FilterByLocationId(mUpdate.Location.Id);
                var favoritesIndexIds = favorites.Select(fav => fav.Id2).ToList();

                //Log the favorite additions/deletions
                if (mIsServiceDb)
                {
                    var logs = LocationsFavoritesChangeLogger.LogChanges(mUpdate.LocationFavoriteIds,
                                                                         mUpdate.Location.Id,
                                                                         GetLocationParentId(logInfo.DbConnection),
                                                                         favoritesIndexIds,
                                                                         logInfo);
                    mModifiedLocationFavoritesLogs.AddRange(logs);
                }

                var locFavDb = new LocationsFavoritesDb(logInfo.DbConnection);

                //Delete old entries in result set
                favoritesIndexIds.Except(mUpdate.LocationFavoriteIds).ToList().ForEach(deletedFavId =>
                {
                    locFavDb.Delete(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = deletedFavId });
                });

                //Add new entries in itemlist
                mUpdate.LocationFavoriteIds.Except(favoritesIndexIds).ToList().ForEach(addedFavId =>
                {
                    locFavDb.Add(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = addedFavId });
                });

                // Active devices are told the location changed whenever a favorite list was
                // supplied, even if the diff was empty.
                if (mIsServiceDb)
                {
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(
                        new WcfPendingUpdate(PendingUpdateTypes.Location, mUpdate.Location.Id, logInfo.LogTime));
                }
            }
        }
        #region temp
        /// <summary>
        /// Placeholder name for a parent created before its real data arrives, e.g. location 42
        /// gives "Temp42".
        /// </summary>
        public static string GetTempLocationName(int locationId)
        {
            return $"Temp{locationId}";
        }

        /// <summary>
        /// Creates a placeholder org location with the missing id and a tree relation with Id1 of
        /// -1 and Id2 of that id; on the service database it does nothing.
        /// </summary>
        private void HandleMissingLocationTreeParentReference(LocationDb locDb, LocationTreeDb locTreeDb, int locId)
        {
            //if this failed first time through and we try again just leave the temp location (if it is present)
            if (!mIsServiceDb)
            {
                Log.Write("Inserting temporary location for parent");
                locDb.Add(new WcfLocation(LocationTypes.OrgLocation){ Id = locId, Name = GetTempLocationName(locId) });
                locTreeDb.Add(new WcfIdRelation {Id1 = -1, Id2 = locId});
            }
        }
        #endregion
    }
}
