/*
 * Applies a location update locally or through the service and then notifies listeners. GetUpdater
 * keeps the LocationUpdater it builds in a field, so FireEvents can later publish the tool ids it
 * touched along with the location id. ManageUpdate first checks the device case: an update that
 * would deactivate the device's own location is not applied. Instead a shutdown request is
 * published.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared.Devices;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
   public class LocationGuiUpdater : AbstractGuiUpdater
   {
      private readonly bool mIsCalledFromDevice;
      private readonly int mMatchingDeviceLocationId;
      private readonly IUserDefinedFieldCacheProvider mUdfCache;
      private LocationUpdater mUpdater;

      public WcfLocationUpdate Update { get; private set; }

      public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationGuiUpdater_Email;

      /// <summary>
      /// With the default of -2 the deactivation guard in ManageUpdate matches only a location
      /// whose id is -2; a null Location never matches because the lifted comparison yields false.
      /// </summary>
      public LocationGuiUpdater(WcfLocationUpdate update, bool isCalledFromDevice, IUserDefinedFieldCacheProvider udfCache, /* The location ID that matches with the current loc should the location end up being updated */ int matchingDeviceLocationId = -2)
      {
         mIsCalledFromDevice = isCalledFromDevice;

         Update = update;

         mMatchingDeviceLocationId = matchingDeviceLocationId;

         mUdfCache = udfCache;
      }

      protected override IDbUpdateManager GetUpdater()
      {
         // The updater is kept in mUpdater because FireEvents reads its UpdatedToolIds after the
         // base has run it.
         mUpdater = new LocationUpdater(Update, false, mUdfCache, mIsCalledFromDevice);

         return mUpdater;
      }

      public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
      {
         // All three conditions must hold: the call comes from a device, the update targets the
         // device's own location, and it marks that location deactivated. In that case the base
         // update and its events are skipped entirely.
         if (mIsCalledFromDevice && Update.Location?.Id == mMatchingDeviceLocationId && Update.Location.Deactivated)
         {
            Common.Log.Write("Rerouting location update that would have deactivated this device");
            eventAggregator.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(
               ShutdownTypes.Log, nameof(LocationGuiUpdater)));

            return;
         }

         base.ManageUpdate(logInfo, eventAggregator, saveEventLogs);
      }

      protected override void FireEvents(IEventAggregator eventAggregator)
      {
         eventAggregator.GetEvent<LocationUpdateEvent>().Publish(Update.Location.Id);

         if (mUpdater?.UpdatedToolIds.Count != 0)
         {
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdater.UpdatedToolIds);
         }
      }

      protected override void InternalUpdateToService(IDisplayManagerInfo info)
      {
         // The service's returned update replaces the local copy, so later steps use what the
         // service sent back.
         Update = info.ServiceInterface.LocationUpdate(Update);
      }
   }
}
