/*
 * Packages one maintenance type change for the shared AbstractGuiUpdater pipeline. It supplies a
 * MaintenanceTypeUpdater for the database path and a MaintenanceTypeUpdate service call for the
 * remote path. It also publishes a MaintenanceTypeUpdateEvent carrying the object's id.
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


namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypeGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation{ get; } = ConditionLocations.MaintenanceTypeGuiUpdater;

        private WcfMaintenanceType mUpdate;

        public MaintenanceTypeGuiUpdater(WcfMaintenanceType update)
        {
            this.mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new MaintenanceTypeUpdater( mUpdate );
        }

        protected override void FireEvents( IEventAggregator eventAggregator )
        {
            eventAggregator.GetEvent<MaintenanceTypeUpdateEvent>().Publish( mUpdate.Id );
        }

        protected override void InternalUpdateToService( IDisplayManagerInfo info )
        {
            // The service's returned object replaces the held one, so anything that reads mUpdate
            // afterwards, including FireEvents, uses the returned copy.
            mUpdate = info.ServiceInterface.MaintenanceTypeUpdate( mUpdate );
        }        
    }
}
