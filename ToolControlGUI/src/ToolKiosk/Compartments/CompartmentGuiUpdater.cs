/*
 * Applies a list of compartment updates through a CompartmentUpdater and then publishes events
 * naming the affected compartments and tools. Execute validates against the database, builds a log
 * record stamped with the current UTC time, and hands off to the base class's ManageUpdate.
 * FireEvents reads mUpdater for associated tool ids, and only GetUpdater sets that field, so
 * GetUpdater must have run before FireEvents is called.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolKiosk.Compartments
{
    public class CompartmentGuiUpdater : AbstractGuiUpdater
    {
        public List<WcfCompartmentUpdate> Update { get; private set; }
        /// <summary>
        /// Optional; when null, GetUpdater builds the updater without an event log record.
        /// </summary>
        private EventLogInfo mEventLogInfo;
        private CompartmentUpdater mUpdater;
        #region Constructor

        public CompartmentGuiUpdater(List<WcfCompartmentUpdate> update, EventLogInfo eventLogInfo = null)
        {
            Update = update;
            mEventLogInfo = eventLogInfo;
        }

        #endregion
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DispenserCompartments;

        protected override void FireEvents(Microsoft.Practices.Composite.Events.IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CompartmentUpdateEvent>().Publish(Update.Select( x => x.ID).ToList());
            // The compartment event is published every time, but the tool event only when the
            // updater reported at least one associated tool.
            if(mUpdater.AssociatedToolIds.Count != 0)
            {
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdater.AssociatedToolIds);
            }
        }
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {

        }
        public void Execute(int currentEmployeeId, Microsoft.Practices.Composite.Events.IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            ValidateUpdate(dbConnectionString);
            // One LogInfo carries the acting employee id and a single UTC timestamp for the whole
            // run.
            var logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // Chooses the CompartmentUpdater constructor by whether an event log record was
            // supplied; the result is kept in mUpdater for FireEvents.
            if(mEventLogInfo != null)
            {
                mUpdater = new CompartmentUpdater(Update, mEventLogInfo);
            }
            else
            {
                mUpdater = new CompartmentUpdater(Update, false);
            }
            return mUpdater;
        }
    }
}
