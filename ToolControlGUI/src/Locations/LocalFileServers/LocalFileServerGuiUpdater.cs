using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.LocalFileServers
{
    /// <summary>
    /// Saves one local file server, sends it to the service and publishes its id.
    /// </summary>
    public class LocalFileServerGuiUpdater : AbstractGuiUpdater
    {
        private WcfLocalFileServer mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalFileServerUpdater;

        public LocalFileServerGuiUpdater(WcfLocalFileServer update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocalFileServerUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<LocalFileServerUpdatedEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service's reply replaces the update, so the event carries the ids it returned.
            mUpdate = info.ServiceInterface.LocalFileServerUpdate(mUpdate);
        }
    }
}
