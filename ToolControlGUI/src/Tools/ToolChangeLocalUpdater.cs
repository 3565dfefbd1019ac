/*
 * Runs a batch of tool change updates against the local database and then publishes GUI events for
 * the affected tools. The base updater obtains its database update manager from GetUpdater, which
 * builds a ToolChangeUpdater and keeps it in mUpdater. FireEvents reads that stored updater's
 * resulting pending updates, so events can be fired only after GetUpdater has run. Nothing is sent
 * to the service: InternalUpdateToService returns at once.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolChangeLocalUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.VendorLookup
                                                                         | ConditionLocations.MasterPartNumberLookup;

        private readonly List<WcfToolChangeUpdate> mUpdates;
        private readonly EventLogInfo mEventLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        private ToolChangeUpdater mUpdater;

        public ToolChangeLocalUpdater(List<WcfToolChangeUpdate> updates, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider udfCache)
        {
            this.mUpdates = updates;
            mEventLogInfo = eventLogInfo;
            mUdfCache = udfCache;
        }

        /// <summary>
        /// Builds an EventLogInfo that carries only the device location id.
        /// </summary>
        public ToolChangeLocalUpdater(List<WcfToolChangeUpdate> updates, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
            : this(updates, new EventLogInfo {DeviceLocationId = deviceLocationId}, udfCache)
        {
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new ToolChangeUpdater(mUpdates, mEventLogInfo, mUdfCache);
            return mUpdater;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Tool ids come from every update plus the tool ids of the pending updates the updater
            // produced, with non-positive ids and duplicates dropped; for example, update ids 5
            // and 0 with pending tool ids 5 and 7 publish [5, 7].
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(
                mUpdates.Select(u => u.Id).Concat(
                   mUpdater.ResultingPendingUpdates.Select(pu => pu.ToolId)).Where(id => id > 0).Distinct().ToList());
            // Master ids come only from updates that carry a ToolChange, and the event is skipped
            // when there are none.
            var masterIds = mUpdates.Where(u => u.ToolChange != null)
                .Select(u => u.ToolChange.MasterToolID).Distinct().ToList();
            if (masterIds.Count > 0)
                eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish(masterIds);

            // The maintenance event is published once per update that has maintenance changes,
            // each time with that single tool id.
            mUpdates.Where(u => u.ToolMaintenanceChanges != null).Select(u => u.Id)
                .ToList().ForEach(id => eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(id));
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            //	We do our own thing, at our own time, no calling back
            return;
        }

        /// <summary>
        /// The update is validated against the connection before the log info is built, stamped
        /// with the current UTC time.
        /// </summary>
        public void Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            ValidateUpdate(dbConnectionString);
            var logInfo = new LogInfo(dbConnectionString, currentEmployeeId, System.DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }

        /// <summary>
        /// This overload skips validation, always passes true and hands ManageUpdate no event
        /// aggregator; FireEventsPostScope publishes the events separately.
        /// </summary>
        public void Execute(LogInfo logInfo)
        {
            ManageUpdate(logInfo, true);
        }

        /// <summary>
        /// Exposes the protected FireEvents, which needs GetUpdater to have run already.
        /// </summary>
        public void FireEventsPostScope(IEventAggregator eventManager)
        {
            FireEvents(eventManager);
        }
    }
}
