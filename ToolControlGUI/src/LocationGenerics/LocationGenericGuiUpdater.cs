/*
 * Wraps one location generic record for the shared GUI updater flow. It can supply a database
 * update manager for the record, send the record to the service, or publish an update event
 * carrying the record's Id. The base class decides which of these run and when.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;

namespace ToolControlGUI.LocationGenerics
{
    public class LocationGenericGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.Invalid_LocationGenericGuiUpdater;
        public WcfLocationGeneric Update { get; private set; }

        public LocationGenericGuiUpdater(WcfLocationGeneric update)
        {
            Update = update;
        }

        protected override ToolControlSystem.Interfaces.IDbUpdateManager GetUpdater()
        {
            return new LocationGenericUpdater(Update, false);
        }


        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<LocationGenericUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // Update is replaced by the object the service returns, so anything that reads Update
            // afterward, such as the Id published in FireEvents, sees the service's copy.
            Update = info.ServiceInterface.LocationGenericUpdate(Update);
        }
    }
}
