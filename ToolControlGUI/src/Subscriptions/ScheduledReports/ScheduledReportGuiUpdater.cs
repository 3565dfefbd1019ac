/*
 * Wraps one scheduled-report record so the shared updater base can send it to the service, build
 * its database updater and publish a change event for it. The record in Update is replaced by the
 * one the service returns, so later use of Update sees the service's copy.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    public class ScheduledReportGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Hides the base member of the same name; the private setter means only the constructor
        /// and InternalUpdateToService replace it.
        /// </summary>
        public new WcfScheduledReport Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DBIOManager_WcfScheduledReport;

        public ScheduledReportGuiUpdater(WcfScheduledReport update)
        {
            Update = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the Id is published; the list view model ignores it and reloads everything from
            // the database.
            eventAggregator.GetEvent<ScheduledReportUpdateEvent>().Publish(Update.Id);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ScheduledReportUpdater(Update);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            Update = info.ServiceInterface.ScheduledReportUpdate(Update);
        }
    }
}
