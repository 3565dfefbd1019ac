using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Saves one audit type with its locations, status and maintenance types, sends it to the service and publishes its id.
    /// </summary>
    public class AuditTypeGuiUpdater : AbstractGuiUpdater
    {
        private WcfAuditTypeUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ExecutingEditAuditTypes;

        public AuditTypeGuiUpdater(WcfAuditTypeUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new AuditTypeUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<AuditTypeUpdateEvent>().Publish(mUpdate.AuditType.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service's reply replaces the update, so the event carries the ids it returned.
            mUpdate = info.ServiceInterface.AuditTypeUpdate(mUpdate);
        }
    }
}
