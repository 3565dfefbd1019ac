/*
 * Sends a batch of employee updates to the service in one call and replaces Updates with the list
 * it returns. Execute is overridden to go straight to SendUpdateToService. The local-database
 * updater and event hooks throw NotSupportedException, so those steps must not be reached.
 */
using System;
using System.Collections.Generic;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeeGuiUpdates : AbstractGuiUpdater
	{

		public List<WcfEmployeeUpdate> Updates { get; private set; }

		public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EmployeeFillListXml;

		public EmployeeGuiUpdates(List<WcfEmployeeUpdate> updates)
		{
			Updates = updates;
		}

		protected override IDbUpdateManager GetUpdater()
		{
			throw new NotSupportedException();
		}

		protected override void FireEvents(IEventAggregator eventAggregator)
		{
			throw new NotSupportedException();
		}

		protected override void InternalUpdateToService(IDisplayManagerInfo info)
		{
			Updates = info.ServiceInterface.EmployeeUpdates(Updates);
		}

		public override void Execute(IDisplayManagerInfo info)
		{
			SendUpdateToService(info);
		}
	}
}
