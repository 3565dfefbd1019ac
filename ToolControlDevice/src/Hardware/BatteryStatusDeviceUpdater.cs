/*
 * Turns a BatteryControlStatus snapshot into a database update. GetUpdater collects the battery
 * statuses into a list, sets each one's location to the device location from the event info, and
 * passes both to a BatteryUpdater. No events are published, and pushing to the display service
 * throws NotSupportedException.
 */
using Microsoft.Practices.Composite.Events;
using System;
using System.Linq;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlDevice.Hardware.BatteryStatus;
#pragma warning disable 1591
namespace ToolControlDevice.Hardware
{
    public class BatteryStatusDeviceUpdater : AbstractGuiUpdater
    {
        private BatteryControlStatus mStatus;
        private EventLogInfo mEventInfo;

        public override ConditionLocations ConditionLocation { get { return ConditionLocations.BatteryStatus; } }

        public BatteryStatusDeviceUpdater(BatteryControlStatus status, EventLogInfo eventInfo)
        {
            mStatus = status;
            mEventInfo = eventInfo;
        }
        protected override void FireEvents(IEventAggregator eventAggregator)
        { }
        protected override IDbUpdateManager GetUpdater()
        {
            var batteries = mStatus.BatteryStatuses.ToList();
            foreach (var battery in batteries)
            {
                // The location comes from the event info, not the status, so every battery in the
                // update is tied to the reporting device's location.
                battery.LocationId = mEventInfo.DeviceLocationId;
            }
            return new BatteryUpdater(batteries, mEventInfo);
        }

        protected override void InternalUpdateToService(ToolControlGUI.IDisplayManagerInfo info)
        {
            throw new NotSupportedException();
        }
    }
}
#pragma warning restore 1591
