/*
 * Wraps one WcfGroupUpdate for the shared AbstractGuiUpdater flow. It supplies a GroupUpdater for
 * that update, sends it through the service interface, and publishes GroupUpdateEvent with the
 * group's id. The GroupManager condition location is used for this kind of update.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupGuiUpdater : AbstractGuiUpdater
    {
        private WcfGroupUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GroupManager;

        public GroupGuiUpdater(WcfGroupUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new GroupUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<GroupUpdateEvent>().Publish(mUpdate.Group.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service's returned update replaces the one held, so a later FireEvents publishes
            // the id of the group the service returned.
            mUpdate = info.ServiceInterface.GroupUpdate(mUpdate);
        }
    }
}
