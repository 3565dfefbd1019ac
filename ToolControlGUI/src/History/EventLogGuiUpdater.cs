/*
 * Packages a list of event log records for the abstract GUI updater. GetUpdater hands the list to
 * the database event log update manager, and FireEvents publishes nothing.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Microsoft.Practices.Composite.Events;

using ToolControlGUI.Shared;

namespace ToolControlGUI.History
{
    public class EventLogGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ExecuteGuiUpdates180;

        private readonly List<ToolControlSystem.Wcf.WcfEventLog> mUpdate;

        public EventLogGuiUpdater(List<WcfEventLog> update)
        {
            mUpdate = update;
        }

        /// <summary>
        /// A new manager is built on each call, around the same list instance.
        /// </summary>
        protected override IDbUpdateManager GetUpdater() => new ToolControlDatabase.UpdateManagers.EventLogUpdater(mUpdate);

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
        }
    }
}
