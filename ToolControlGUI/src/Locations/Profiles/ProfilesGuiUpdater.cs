/*
 * Carries one changed WcfProfile through the AbstractGuiUpdater hooks. It builds a ProfileUpdater
 * for the database, publishes ProfileUpdateEvent with the profile's Id, and sends the profile to
 * the service.
 */
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilesGuiUpdater : AbstractGuiUpdater
    {
        private WcfProfile mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfilesGui;
        public ProfilesGuiUpdater(WcfProfile update)
        {
            mUpdate = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new ProfileUpdater(mUpdate, false);
        }
        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ProfileUpdateEvent>().Publish(mUpdate.Id);
        }
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The held profile is replaced by the one the service returns. If GetUpdater or
            // FireEvents run after this call, they use the returned object.
            mUpdate = info.ServiceInterface.ProfileUpdate(mUpdate);
        }
    }
}
