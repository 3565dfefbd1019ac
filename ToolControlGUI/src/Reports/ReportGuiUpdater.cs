/*
 * Wraps a changed WcfReport for the shared GUI update steps of AbstractGuiUpdater. It supplies a
 * ReportUpdater for the database write and sends the report through the service interface, keeping
 * the returned copy. It then publishes ReportUpdateEvent carrying the report's Id.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlDatabase.UpdateManagers;
using Common;
using ToolControlSystem;

namespace ToolControlGUI.Reports
{
    public class ReportGuiUpdater : AbstractGuiUpdater
    {

        public WcfReport Update { get; private set; }

        public ReportGuiUpdater(WcfReport update)
        {
            Update = update;
        }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ReportUpdateGui;

        protected override IDbUpdateManager GetUpdater()
        {
            return new ReportUpdater(Update,false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ReportUpdateEvent>().Publish(Update.Id);
        }
        
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // Update is replaced by the service's returned report. From then on, GetUpdater and
            // FireEvents use that returned object.
            Update = info.ServiceInterface.ReportUpdate(Update);
        }

    }
}
