/*
 * Sends a batch of user-defined fields to the service in one call and keeps the returned list in
 * Updates. The database update manager and event publishing both throw NotSupportedException, and
 * Execute is routed straight to SendUpdateToService.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public class UserDefinedFieldGuiUpdates : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation => ConditionLocations.Invalid_UserDefinedFieldGuiUpdates;
        public List<WcfUserDefinedField> Updates { get; private set; }

        public UserDefinedFieldGuiUpdates(List<WcfUserDefinedField> updates)
        {
            Updates = updates;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            throw new System.NotSupportedException();
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new System.NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // Updates is replaced by the service's returned list, so callers should read results
            // from Updates after sending.
            Updates = info.ServiceInterface.UserDefinedFieldUpdates(Updates);
        }

        public override void Execute(IDisplayManagerInfo info)
        {
            SendUpdateToService(info);
        }
    }
}
