/*
 * Two updaters that each write one WcfPocket through PocketUpdater and publish a PocketUpdateEvent
 * carrying the pocket's ID. They supply the GetUpdater and FireEvents overrides to
 * AbstractGuiUpdater, and their Execute methods enter the base class's ManageUpdate.
 * PocketGuiUpdater takes a LogInfo from the caller and throws on the service path.
 * PocketChangeLocalUpdater builds its LogInfo from an employee ID and a connection string, stamped
 * with the current UTC time, and passes the event aggregator and the log flag through.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlGUI.ServiceInterface;
using Microsoft.Practices.Composite.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools.Pockets
{
    public class PocketGuiUpdater: AbstractGuiUpdater
    {
        public WcfPocket Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.PocketGuiUpdater_Main;


        public PocketGuiUpdater(WcfPocket update)
        {
            Update = update;
        }
        
        protected override IDbUpdateManager GetUpdater()
        {
            return new PocketUpdater(Update, useDbIdentity: false, writePendingUpdates: true);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(Update.ID);
        }
        
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // Calling the service path on this updater throws NotSupportedException, so callers go
            // through Execute and ManageUpdate instead.
            throw new NotSupportedException();
        }

        public void Execute(LogInfo logInfo)
        {
            ManageUpdate(logInfo);
        }
     
        /// <summary>
        /// Publishes one PocketUpdateEvent per ID, in list order, without writing anything. An
        /// empty list publishes nothing, and a null list throws.
        /// </summary>
        public static void FireEventsIndependent(IEventAggregator eventAggregator, List<int> pocketIds)
        {
            pocketIds.ForEach(p => eventAggregator.GetEvent<PocketUpdateEvent>().Publish(p));
        }
    }

    public class PocketChangeLocalUpdater: AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.PocketChangeLocalUpdater_Main;
        
        private readonly WcfPocket mUpdate;

        public PocketChangeLocalUpdater(WcfPocket update)
        {
            mUpdate = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // PocketUpdater only modifies pockets already stored.
            return new PocketUpdater(mUpdate, useDbIdentity: false, writePendingUpdates: true);
        }

        /// <summary>
        /// Left empty, so the service step of this updater does nothing, unlike PocketGuiUpdater's,
        /// which throws.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            
        }

        public void Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            // The log timestamp is the UTC time at the moment Execute is called.
            var logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }

    }
}
