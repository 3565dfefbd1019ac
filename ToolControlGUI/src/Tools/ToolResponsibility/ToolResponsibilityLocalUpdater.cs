/*
 * Applies a responsibility update directly to the database reached through this display's
 * connection string, and makes no service call. Execute validates the update and builds a
 * change-log record from the connection string, the current employee and the current UTC time. It
 * then calls ManageUpdate. FireEvents publishes the update's tool ids and a false connection
 * pulse.
 */
using Microsoft.Practices.Composite.Events;
using System;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public class ToolResponsibilityLocalUpdater : AbstractToolResponsibilityGuiUpdater
    {
        public override ConditionLocations ConditionLocation
        { get { return ConditionLocations.R372_ToolResponsibilityLocalUpdater_Execute; } }

        public ToolResponsibilityLocalUpdater(WcfToolResponsibilityUpdate update, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache) : base(update, deviceLocationId, udfCache)
        { }

        /// <summary>
        /// Empty because this path never calls the service, so all database work happens through
        /// ManageUpdate in Execute.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        { }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdate.ToolIds);
            eventAggregator.GetEvent<ServiceConnectionPulseEvent>().Publish(false);
        }

        public override void Execute(IDisplayManagerInfo info)
        {
            ValidateUpdate(info);
            var logInfo = new ToolControlDatabase.ChangeLogging.LogInfo(info.DbConnectionString, info.CurrentEmployee.Id, DateTime.UtcNow);
            // The third argument is the save-event-logs flag, so event logs are saved for releases
            // and not for requests.
            ManageUpdate(logInfo, info.EventManager, mUpdate.IsReleasing);
        }
    }
}
