/*
 * Wraps a single employee update for the GUI update pipeline. It supplies a local-database
 * updater, publishes EmployeeUpdateEvent with the employee id, and sends the update to the service
 * with an optional new image file. The image push is ordered around the service call. An existing
 * employee's image is pushed first. A new one (Id -1) has its image pushed only after the service
 * returns, using the returned employee rather than the -1 placeholder.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeeGuiUpdater : AbstractGuiUpdater
	{

		private readonly string mNewImageFilePath;

		public WcfEmployeeUpdate Update { get; private set; }

		public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EmployeeUpdateLocalDb;

		public EmployeeGuiUpdater(WcfEmployeeUpdate update, string newImageFilePath = null)
		{
			Update = update;
			mNewImageFilePath = newImageFilePath;
		}

		protected override IDbUpdateManager GetUpdater()
		{
			return new EmployeeUpdater(Update, false);
		}

		protected override void FireEvents(IEventAggregator eventAggregator)
		{
			eventAggregator.GetEvent<EmployeeUpdateEvent>().Publish(Update.Employee.Id);
		}

		protected override void InternalUpdateToService(IDisplayManagerInfo info)
		{
			// isInsert is taken before the service call because the call replaces Update with its
			// result.
			bool isInsert = Update.Employee.Id == -1;
			// if this is not an insert and we have a new image, send it
			if (!isInsert && !string.IsNullOrWhiteSpace(mNewImageFilePath))
			{
				new ImagePusher(Update.Employee, mNewImageFilePath, info.StreamInterface).Push();
			}

			// FirstOrDefault leaves Update null if the service returns an empty list.
			Update = info.ServiceInterface.EmployeeUpdates(new List<WcfEmployeeUpdate> { Update }).FirstOrDefault();

			if (isInsert && !string.IsNullOrWhiteSpace(mNewImageFilePath))
			{
				// after the insert, if this is an insert and we have a new image, send it
				ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.EmployeeExecuteUpdates_ImagePush, info,
					delegate { new ImagePusher(Update.Employee, mNewImageFilePath, info.StreamInterface).Push(); });
			}
		}
	}
}
