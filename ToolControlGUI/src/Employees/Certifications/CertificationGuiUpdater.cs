/*
 * Wraps one WcfCertification so the shared AbstractGuiUpdater pipeline can save it. Through its
 * overrides, the held object can be written by a database update manager (GetUpdater) or sent
 * through the service interface (InternalUpdateToService), and its Id is published on
 * CertificationUpdateEvent so that certification screens can react.
 */
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    public class CertificationGuiUpdater : AbstractGuiUpdater
    {
        private WcfCertification mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.CertificationGuiUpdater;

        public CertificationGuiUpdater(WcfCertification update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new CertificationUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CertificationUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service's returned object replaces the held one, so a later FireEvents publishes
            // the Id the service sent back.
            this.mUpdate = info.ServiceInterface.CertificationUpdate(this.mUpdate);
        }
    }
}
