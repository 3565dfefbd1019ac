/*
 * Wraps one customization update so the updater base can send it to the service, apply it locally
 * and announce it. The overrides build the local database updater from the held update and publish
 * the customization's ID as a CustomizationUpdateEvent. The service call replaces the held update
 * with the service's reply.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Customizations
{
    public class CustomizationGuiUpdater : AbstractGuiUpdater
    {
        private WcfCustomizationUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.CustomizationGuiUpdater_GetUpdater_FromIssueTool;

        public CustomizationGuiUpdater(WcfCustomizationUpdate update)
        {
            mUpdate = update;
        }
    
        protected override IDbUpdateManager GetUpdater()
        {
            return new CustomizationUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CustomizationUpdateEvent>().Publish(mUpdate.Customization.ID);
        }


        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // Any GetUpdater or FireEvents call made after this works from the object the service
            // returned, not the one passed to the constructor.
            mUpdate = info.ServiceInterface.CustomizationUpdate(mUpdate);
        }
    }
}
