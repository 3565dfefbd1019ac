using System.Collections.Generic;
using ToolControlOperations.EventLog;
using static ToolControlOperations.EventLog.DbChange.MasterToolsDataLogBuilder;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
	public static class MasterToolsDataChangeLogger
	{
		/// <summary>
		/// Gets a list of event logs for an update to a wcf object. Should only be called after the edit is applied to the
		/// database
		/// </summary>
		/// <param name="update">The object with updated values.</param>
		/// <param name="old">The object before being updated. If null the object is considered new.</param>
		/// <param name="info">
		///		The additional information that is necessary to log the entry that isn't included in the object and isn't
		///		derived from "update/old". Is also is used to get other pieces of information from the database. 
		/// </param>
		public static List<WcfEventLog> LogChanges(
			this WcfMasterToolData update,
			WcfMasterToolData old,
			LogInfo info)
		{
			var result = new List<WcfEventLog>();

			// A null old counts as a change unless update's constants are also null. Only the fact
			// of a change is logged, never the values.
			if (update.SignatureConstants != old?.SignatureConstants)
			{
				result.Add(
					SignatureConstantsChanged(info.LogTime, info.EmployeeId, update.MasterToolId));
			}

			return result;
		}
	}
}
