/*
 * Supplies the status-type parts of a GUI update: the condition location, a database update
 * manager for one status type, a service call that replaces it with the service's copy, and an
 * event carrying its id.
 */
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypeGuiUpdater : AbstractGuiUpdater
	{
		public override ConditionLocations ConditionLocation { get; } = ConditionLocations.StatusTypesUpdate;

		private WcfStatusType mUpdate;

		public StatusTypeGuiUpdater(WcfStatusType update)
		{
			mUpdate = update;
		}

		protected override IDbUpdateManager GetUpdater()
		{
			return new StatusTypeUpdater(mUpdate, false);
		}

		protected override void FireEvents(IEventAggregator eventAggregator)
		{
			eventAggregator.GetEvent<StatusTypeUpdateEvent>().Publish(mUpdate.Id);
		}

		protected override void InternalUpdateToService(IDisplayManagerInfo info)
		{
			// Any later GetUpdater or FireEvents call works on the object the service returned,
			// not on the one passed in.
			mUpdate = info.ServiceInterface.StatusTypeUpdate(mUpdate);
		}
	}
}
