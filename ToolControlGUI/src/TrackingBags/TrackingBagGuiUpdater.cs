/*
 * Adds or deletes one tracking bag, identified by its tag, through the service only. The database
 * update manager and event publishing paths both throw NotSupportedException. The service call
 * sends the tag, the delete flag and the employee id override from the base class, and stores the
 * returned id in TrackingBagId.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.TrackingBags
{
    public class TrackingBagGuiUpdater : ToolControlGUI.Shared.AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation => ConditionLocations.Invalid_TrackingBagGuiUpdater;
        public string TrackingBagTag { get; }
        public int TrackingBagId { get; private set; }
        public bool IsDeleting { get; }

        public TrackingBagGuiUpdater(string bagTag, bool isDeleting)
        {
            TrackingBagTag = bagTag;
            IsDeleting = isDeleting;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new System.NotSupportedException();
        }

        protected override ToolControlSystem.Interfaces.IDbUpdateManager GetUpdater()
        {
            throw new System.NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // TrackingBagId stays 0 until this call has run.
            TrackingBagId = info.ServiceInterface.TrackingBagUpdate(TrackingBagTag, IsDeleting, GetDeviceLoggedInEmployeeIdOverride(info));
        }
    }
}
