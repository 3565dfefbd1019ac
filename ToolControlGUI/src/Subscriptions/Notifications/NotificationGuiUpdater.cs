/*
 * Carries one notification change through the base updater: sending it to the service, applying it
 * to the local database through NotificationUpdater and publishing it as a
 * NotificationUpdateEvent. The base class decides when each override runs.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class NotificationGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiUpdaterVMInstance_Instance;

        private WcfNotificationUpdate mUpdate;

        public NotificationGuiUpdater(WcfNotificationUpdate update)
        {
            mUpdate = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<NotificationUpdateEvent>().Publish(mUpdate);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new NotificationUpdater(mUpdate);
        }

        /// <summary>
        /// Replaces the held update with the service's reply, so any later FireEvents or GetUpdater
        /// call works with the returned object.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            mUpdate = info.ServiceInterface.NotificationUpdate(mUpdate);
        }
    }
}
