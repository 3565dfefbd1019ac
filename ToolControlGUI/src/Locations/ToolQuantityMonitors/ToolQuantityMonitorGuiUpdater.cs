/*
 * Saves one tool quantity monitor through the AbstractGuiUpdater hooks by wrapping it in a
 * one-element array for ToolQuantityMonitorUpdater. No events are published. The service route
 * throws NotSupportedException, so any path that reaches it fails.
 */
using System;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class ToolQuantityMonitorGuiUpdater : AbstractGuiUpdater
    {
        private readonly WcfToolQuantityMonitor mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolQuantityMonitorGui;
        public ToolQuantityMonitorGuiUpdater(WcfToolQuantityMonitor update)
        {
            mUpdate = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new ToolQuantityMonitorUpdater(new WcfToolQuantityMonitor[] { mUpdate });
        }
        protected override void FireEvents(IEventAggregator eventAggregator) { }
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            throw new NotSupportedException();
        }
    }
}
