using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Devices
{
    /// <summary>
    /// Applies a device change that the service sends (the device with its tool, master tool and default tool) and publishes the device's location id.
    /// </summary>
    public class DeviceGuiUpdater : AbstractGuiUpdater
    {
        private WcfDeviceUpdate mUpdate;
        private readonly string mMySerialNumber;
        private readonly bool mIsAdmin;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceUpdate;

        public DeviceGuiUpdater(WcfDeviceUpdate update, string mySerialNumber, bool isAdmin, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdate = update;
            mMySerialNumber = mySerialNumber;
            mIsAdmin = isAdmin;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DeviceUpdater(mUpdate, mMySerialNumber, mUdfCache, false, mIsAdmin);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<DeviceUpdateEvent>().Publish(mUpdate.Device.InventoryLocationId);
        }
    }
}
