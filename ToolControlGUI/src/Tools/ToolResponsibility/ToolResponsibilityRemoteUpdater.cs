/*
 * Sends a responsibility update through the service interface instead of the database.
 * ManageUpdate and FireEvents are empty here, so the only work is InternalUpdateToService, which
 * passes the update and device location id to the service.
 */
using Microsoft.Practices.Composite.Events;
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public class ToolResponsibilityRemoteUpdater : AbstractToolResponsibilityGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get { return ConditionLocations.R359_ToolResponsibilityRemoteUpdater_Execute; } }

        public ToolResponsibilityRemoteUpdater(WcfToolResponsibilityUpdate update, Int32 deviceLocationId, IUserDefinedFieldCacheProvider udfCache) : base(update, deviceLocationId, udfCache)
        { }

        public override void ManageUpdate(ToolControlDatabase.ChangeLogging.LogInfo logInfo, IEventAggregator eventAggregator, Boolean saveEventLogs)
        { }

        protected override void FireEvents(IEventAggregator eventAggregator)
        { }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The returned update replaces the field, so any later read of mUpdate sees the
            // service's result rather than the object given to the constructor.
            mUpdate = info.ServiceInterface.ToolResponsibilityUpdate(mUpdate, mDeviceLocationId);
        }
    }
}
