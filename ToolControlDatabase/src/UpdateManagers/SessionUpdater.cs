/*
 * Records a session once, keyed by location and session ID, and never changes a session that is
 * already stored. No previous state is loaded, so GetPreviousInfo is fixed and LogChanges and
 * Validate return empty lists.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
	public class SessionUpdater : IDbUpdateManager
	{
		private WcfSession mUpdate;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.SESSION;
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		public SessionUpdater(WcfSession update)
		{
			mUpdate = update;
		}

		public string GetUpdateType()
		{
			return "SessionUpdater";
		}

		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo() ?? "(Empty)";
		}

		public string GetPreviousInfo()
		{
			return "(Empty)";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			return new List<WcfEventLog>();
		}

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			// Capacity zero: nothing is ever checked, so every session passes validation.
			return new List<ValidationError>(0);
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			// Insert the session if it doesn't exist already
			SessionDb sessionDb = new SessionDb(logInfo.DbConnection);

			// A repeat of the same location and session ID pair finds the stored row and is
			// silently ignored; differing fields in the update are not written.
			if (sessionDb.GetFromIndex(mUpdate.LocationID, mUpdate.SessionID) == null)
			{
				sessionDb.Add(mUpdate);
			}
		}
	}
}
