/*
 * Supplies the default-tool parts of a GUI update: the condition location, a database update
 * manager over the held list, a service call that swaps in the service's result, and an event
 * carrying the ids of the updated entries.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DefaultTools
{
	public class DefaultToolGuiUpdater : AbstractGuiUpdater
	{
		public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DefaultToolsUpdate;

		private List<WcfDefaultTool> mUpdateList;

		public DefaultToolGuiUpdater(List<WcfDefaultTool> updateList)
		{
			mUpdateList = updateList;
		}

		protected override IDbUpdateManager GetUpdater()
		{
			return new DefaultToolUpdater(mUpdateList, false);
		}

		protected override void FireEvents(IEventAggregator eventAggregator)
		{
			eventAggregator.GetEvent<DefaultToolUpdateEvent>().Publish(mUpdateList.Select(u => u.Id).ToList());
		}

		protected override void InternalUpdateToService(IDisplayManagerInfo info)
		{
			// The service's return value replaces the held list, so GetUpdater and FireEvents use
			// the returned entries when they run after this call.
			mUpdateList = info.ServiceInterface.DefaultToolsUpdate(mUpdateList);
		}
	}
}
