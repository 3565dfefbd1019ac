/*
 * Sends a list of tool change updates for one device location to the service and keeps the list
 * the service returns in place of the original. Validation returns an empty list, no database
 * updater is supplied, and event firing and update management do nothing, so the only work happens
 * in InternalUpdateToService.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolChangeRemoteUpdater : AbstractGuiUpdater
    {
        private List<WcfToolChangeUpdate> mUpdate;
        private int mDeviceLocationId;
        public override ConditionLocations ConditionLocation => ConditionLocations.ToolChangeRemoteUpdater;

        public ToolChangeRemoteUpdater(List<WcfToolChangeUpdate> update, int deviceLocationId)
        {
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
        }

        protected override IDbUpdateManager GetUpdater() => null;

        public override List<ValidationError> Validate(LogInfo logInfo) => new List<ValidationError>(0);

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The returned list replaces the stored one, so any later call sends what the service
            // sent back.
            mUpdate = info.ServiceInterface.ToolChangeUpdate(mUpdate, mDeviceLocationId);
        }

        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {
        }
    }
}
