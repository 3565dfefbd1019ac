using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// Saves which profiles one profile can grant, sends it to the service and publishes the granting profile's id.
    /// </summary>
    public class ProfilesGrantingGuiUpdater : AbstractGuiUpdater
    {
        private WcfProfilesGrantingUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfilesGui;

        public ProfilesGrantingGuiUpdater(WcfProfilesGrantingUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ProfilesGrantingUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ProfilesGrantingUpdateEvent>().Publish(mUpdate.ProfileId);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service's reply replaces the update, so the event carries the ids it returned.
            mUpdate = info.ServiceInterface.ProfilesGrantingUpdate(mUpdate);
        }
    }
}
