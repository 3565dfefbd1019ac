/*
 * Builds two status snapshots on each Refresh: one filtered to the current location and one
 * system-wide for the root location. Each snapshot begins with counts from the issued-temp table.
 * Device online and offline counts and the managed tool count are then written into it. A property
 * change is raised after each snapshot is complete, so bindings see the filled values.
 */
using System.Data.Common;

using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;

namespace ToolControlGUI.Dashboard
{
   public class SystemStatusWidgetVM : AbstractDashboardWidget
   {
      public SystemStatusWidgetVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
      {
      }

      /// <summary>
      /// Nothing to release, because this widget holds no subscriptions.
      /// </summary>
      public override void Dispose()
      {
      }

      /****************************************************************************************************/
      public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedTempDb)
      {
         // Both helpers share the connection supplied by the caller.
         ToolsDb toolsDb = new ToolsDb(dbConnection);
         DeviceDb deviceDb = new DeviceDb(dbConnection);

         FilteredStatus = issuedTempDb.GetFilteredSystemStatusDisplay();

         // The parent location is used at the root. At any other location, the tools outside of the
         // site don't apply.
         var devicesOnlineOffline = deviceDb.GetDevicesOnlineOffline(CurrentLocationId);
         // Item1 holds the online count and Item2 the offline count.
         FilteredStatus.DevicesOnline = devicesOnlineOffline.Item1;
         FilteredStatus.DevicesOffline = devicesOnlineOffline.Item2;
         FilteredStatus.ToolsManaged = toolsDb.GetManagedToolCountForLocation(CurrentLocationId);

         OnPropertyChanged(nameof(FilteredStatus));

         // The root location id makes these queries cover the whole system rather than the current
         // location.
         int rootId = EventLog.ROOT_LOCATION_ID;

         SystemStatus = issuedTempDb.GetTotalSystemStatusDisplay();
         var devicesOnlineOffline2 = deviceDb.GetDevicesOnlineOffline(rootId);
         SystemStatus.DevicesOnline = devicesOnlineOffline2.Item1;
         SystemStatus.DevicesOffline = devicesOnlineOffline2.Item2;
         SystemStatus.ToolsManaged = toolsDb.GetManagedToolCountForLocation(rootId);

         OnPropertyChanged(nameof (SystemStatus));
      }

      /****************************************************************************************************/
      public SystemStatusDataDisplay FilteredStatus { get; private set; }
      public SystemStatusDataDisplay SystemStatus { get; private set; }
   }
}
