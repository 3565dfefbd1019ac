/*
 * Updater for a single user-defined field. It can supply a database update manager, publish an
 * update event with the field's ID, or send the field to the service as a one-element batch. The
 * batch call's first result replaces the stored field.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public class UserDefinedFieldGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.Invalid_UserDefinedFieldGuiUpdater;
        private WcfUserDefinedField mUpdate;

        public UserDefinedFieldGuiUpdater(WcfUserDefinedField update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new UserDefinedFieldUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<UserDefinedFieldUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The service takes a list, so the field is wrapped in a one-element list.
            // FirstOrDefault makes mUpdate null if the service returns an empty list.
            mUpdate = info.ServiceInterface.UserDefinedFieldUpdates(
                new List<WcfUserDefinedField> {mUpdate}).FirstOrDefault();
        }
    }
}
