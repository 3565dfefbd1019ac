using System.Collections.Generic;
using static ToolControlOperations.EventLog.DbChange.MasterToolParentChildLogBuilder;
using static ToolControlSystem.LocalizedText.GUIStrings;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
	public static class MasterToolParentChildChangeLogger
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
			this WcfMasterToolParentChild update,
			WcfMasterToolParentChild old,
			LogInfo info)
		{
			var result = new List<WcfEventLog>();

			if (old == null)
			{
				result.Add(Added(
					info.LogTime, info.EmployeeId,
					update.ParentId, update.ChildId, update.LocationGenericsId));

				// this is used so none of the if statements in the rest of this function fail and so that new fields get
				// logged
				old = new WcfMasterToolParentChild(
					update.ParentId, update.ChildId, update.LocationGenericsId, 1m, null);
			}

			// MinQuantity and ReloadQuantity passed here are localized field labels from
			// GUIStrings, not the properties of either object.
			if (old.MinQuantity != update.MinQuantity)
			{
				result.Add(MinQuantityChanged(
					info.LogTime, info.EmployeeId,
					update.ParentId, update.ChildId, update.LocationGenericsId,
					MinQuantity, old.MinQuantity, update.MinQuantity));
			}

			if (old.ReloadQuantity != update.ReloadQuantity)
			{
				result.Add(ReloadQuantityChanged(
					info.LogTime, info.EmployeeId,
					update.ParentId, update.ChildId, update.LocationGenericsId,
					ReloadQuantity, old.ReloadQuantity, update.ReloadQuantity));
			}

			return result;
		}
	}
}
