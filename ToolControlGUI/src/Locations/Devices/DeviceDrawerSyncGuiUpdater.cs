using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Devices
{
    /// <summary>
    /// Applies the pockets and pallets of a device drawer that the service sends and publishes the device's location id.
    /// </summary>
    public class DeviceDrawerSyncGuiUpdater : AbstractGuiUpdater
    {
        private WcfDeviceDrawerSyncInfo mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceDrawerSyncUpdaterManageUpdate;

        public DeviceDrawerSyncGuiUpdater(WcfDeviceDrawerSyncInfo update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DeviceDrawerSyncUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<DeviceInventorySyncEvent>().Publish(mUpdate.DeviceLocationID);
        }
    }
}
