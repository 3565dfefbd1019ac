/*
 * Wraps one WcfShift for the shared AbstractGuiUpdater flow. It supplies a ShiftUpdater for that
 * shift, sends it through the service interface, and publishes ShiftUpdateEvent with the shift's
 * id. Errors for this update are tied to the ShiftManager condition location.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Shifts
{
    public class ShiftGuiUpdater : AbstractGuiUpdater
    {

        #region Constructors

        public ShiftGuiUpdater(WcfShift update)
        {
            Update = update;
        }

        #endregion


        /// <summary>
        /// Replaced by the service's return value in InternalUpdateToService, so anyone reading
        /// Update afterwards sees the shift as the service returned it.
        /// </summary>
        public WcfShift Update { get; private set; }


        protected override IDbUpdateManager GetUpdater()
        {
            return new ShiftUpdater(Update, false);
        }


        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Publishes the id held at call time, so after a service round-trip it is the id of
            // the returned shift.
            eventAggregator.GetEvent<ShiftUpdateEvent>().Publish(Update.Id);
        }


        #region Overrides of AbstractGuiUpdater


        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ShiftManager;


        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            Update = info.ServiceInterface.ShiftUpdate(Update);
        }

        #endregion
    }
}
