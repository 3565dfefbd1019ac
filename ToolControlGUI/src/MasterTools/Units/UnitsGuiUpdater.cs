/*
 * Packages one unit change for the AbstractGuiUpdater pipeline. It supplies a UnitUpdater for the
 * database path, a UnitUpdate service call for the remote path, and a UnitUpdateEvent carrying the
 * unit's id.
 */
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using Microsoft.Practices.Composite.Events;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.MasterTools.Units
{
    public class UnitsGuiUpdater : AbstractGuiUpdater
    {
        public WcfUnit Update;

        public override ConditionLocations ConditionLocation{ get; } = ConditionLocations.UnitsGuiUpdater;

        public UnitsGuiUpdater(WcfUnit update)
        {
            this.Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new UnitUpdater( Update );
        }

        protected override void FireEvents( IEventAggregator eventAggregator )
        {
            eventAggregator.GetEvent<UnitUpdateEvent>().Publish( Update.Id );
        }

        protected override void InternalUpdateToService( IDisplayManagerInfo info )
        {
            // The service's returned unit replaces the public Update field, so FireEvents and any
            // caller reading Update afterwards see the returned copy.
            this.Update = info.ServiceInterface.UnitUpdate( Update );
        }        
    }
}
