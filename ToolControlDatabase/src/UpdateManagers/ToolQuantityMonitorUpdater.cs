/*
 * Applies a batch of tool quantity monitors, each identified by its LocationID and MasterToolID
 * pair. ManageUpdate adds, updates or deletes each row and keeps any row that already existed in
 * mPreviousItems. LogChanges pairs each update with that earlier row, so it has to run after
 * ManageUpdate to report old values. CreatePendingUpdates queues a device notice for each monitor
 * whose location sits under a device.
 */
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlDatabase.UpdateManagers
{
    public class ToolQuantityMonitorUpdater : IDbUpdateManager
    {
        private WcfToolQuantityMonitor[] mUpdates;
        List<WcfToolQuantityMonitor> mPreviousItems = new List<WcfToolQuantityMonitor>();

        public ToolQuantityMonitorUpdater(WcfToolQuantityMonitor[] updates)
        {
            mUpdates = updates;
        }

        public ConditionLocations ConditionLocation => ConditionLocations.ToolQuantityMonitorUpdater;

        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

        public string GetPreviousInfo()
        {
            if (mPreviousItems.Count == 0) return "(Empty)";
            var result = new StringBuilder();
            mPreviousItems.ForEach(i => result.AppendLine(i.LogInfo()));
            return result.ToString();
        }

        public string GetUpdateInfo()
        {
            var result = new StringBuilder();
            mUpdates.ToList().ForEach(i => result.AppendLine(i.LogInfo()));
            return result.ToString();
        }

        public string GetUpdateType()
        {
            return nameof(ToolQuantityMonitorUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Caches the parent logging location for each location id, so several updates on one
            // location, for example three monitors at location 5, cost one tree lookup instead of
            // three.
            Dictionary<int, int> locationParentDict = new Dictionary<int, int>();

            List<WcfEventLog> result = new List<WcfEventLog>();
            foreach (WcfToolQuantityMonitor update in mUpdates)
            {
                if (!locationParentDict.TryGetValue(update.LocationID,
                        out int loggingId))
                {
                    loggingId = new LocationTreeDb(logInfo.DbConnection)
                        .GetParentLocationLoggingForLocationId(update.LocationID);
                    locationParentDict.Add(update.LocationID, loggingId);
                }
                // Null when no row existed before ManageUpdate ran, or when ManageUpdate has not
                // run yet; the logger then gets no previous state.
                WcfToolQuantityMonitor previous = mPreviousItems.FirstOrDefault(i => i.LocationID == update.LocationID && i.MasterToolID == update.MasterToolID);
                result.AddRange(ToolQuantityMonitorLogger.LogChanges(update, previous, 
                    loggingId, logInfo));
            }
            return result;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new ToolQuantityMonitorsDb(logInfo.DbConnection);
            foreach (var update in mUpdates)
            {
                WcfToolQuantityMonitor item = db.GetByIds(update.LocationID, update.MasterToolID);
                // An existing row is recorded as previous and then deleted or overwritten. A
                // missing row is added unless the update marks it deleted, in which case there is
                // nothing to do.
                if (item != null)
                {
                    mPreviousItems.Add(item);
                    if (update.IsDeleted)
                    {
                        db.Delete(update);
                    }
                    else
                    {
                        db.Update(update);
                    }
                }
                else if (!update.IsDeleted)
                {
                    db.Add(update);
                }
            }
        }

        public void CreatePendingUpdates(LogInfo logInfo)
        {
            var pendingDb = new PendingUpdateDb(logInfo.DbConnection);
            var locationTreeDb = new LocationTreeDb(logInfo.DbConnection);

            foreach (var update in mUpdates)
            {
                // A negative id means the location has no device above it, so no device is told.
                int deviceId = locationTreeDb.GetDeviceAncestorId(update.LocationID);
                if (deviceId >= 0)
                {
                    // For this update type, ToolId carries the master tool id and UpdateId carries
                    // the location id, and the time is the shared log time instead of the current
                    // clock.
                    pendingDb.UpdateForDevice(new WcfPendingUpdate()
                    {
                        UpdateType = PendingUpdateTypes.ToolQuantityMonitor,
                        TimeUpdated = logInfo.LogTime,
                        LocationId = deviceId,
                        ToolId = update.MasterToolID,
                        UpdateId = update.LocationID
                    });
                }
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // This checks only the submitted array and reads nothing from the database.
            return WcfToolQuantityMonitorValidator.Validate(mUpdates);
        }
    }
}
