/*
 * Saves a single contact relation of a location to the local database and signals that location as
 * changed. GetUpdater wraps the stored relation in a LocationContactUpdater, and FireEvents then
 * publishes a location update. Pushing this update to the service is not supported.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
   public class LocationContactGuiUpdater : AbstractGuiUpdater
   {
      public WcfIdRelation Update { get; private set; }

      /// <inheritdoc/>
      public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationContactGuiUpdater_Id;

      public LocationContactGuiUpdater(WcfIdRelation update)
      {
         Update = update;
      }

      protected override IDbUpdateManager GetUpdater()
      {
         return new LocationContactUpdater(Update);
      }

      protected override void FireEvents(IEventAggregator eventAggregator)
      {
         // Id1 of the relation is published as the location id, so subscribers refresh that one
         // location rather than the contact.
         eventAggregator.GetEvent<LocationUpdateEvent>().Publish(Update.Id1);
      }

      protected override void InternalUpdateToService(IDisplayManagerInfo info)
      {
         throw new System.NotSupportedException();
      }
   }
}
