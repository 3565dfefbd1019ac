/*
 * Saves a batch of location closure rows to the local database and announces a tree change. The
 * array given to the constructor goes unchanged into a LocationTreeUpdater. FireEvents then
 * publishes LocationTreeUpdateEvent with a payload of zero instead of a particular location id.
 * Sending this update to the service is not supported.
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
   public class LocationTreeGuiUpdater : AbstractGuiUpdater
   {
      private WcfLocationClosure[] mUpdate;

      /// <inheritdoc/>
      public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTreeGuiUpdater_Closure;

      public LocationTreeGuiUpdater(WcfLocationClosure[] update)
      {
         mUpdate = update;
      }

      protected override IDbUpdateManager GetUpdater()
      {
         return new LocationTreeUpdater(mUpdate);
      }

      protected override void FireEvents(IEventAggregator eventAggregator)
      {
         // The payload is a fixed 0 rather than an id taken from the closure rows.
         eventAggregator.GetEvent<LocationTreeUpdateEvent>().Publish(0);
      }

      protected override void InternalUpdateToService(IDisplayManagerInfo info)
      {
         throw new System.NotSupportedException();
      }
   }
}
