using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// Saves one work location template with its generics, sends it to the service and publishes its id.
    /// </summary>
    public class TemplateGuiUpdater : AbstractGuiUpdater
    {
        private WcfTemplateUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTemplate;

        public TemplateGuiUpdater(WcfTemplateUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationTemplateUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<TemplateUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service's reply replaces the update, so the event carries the ids it returned.
            mUpdate = info.ServiceInterface.TemplateUpdate(mUpdate);
        }
    }
}
