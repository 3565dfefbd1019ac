using System.Collections.Generic;
using ToolControlDatabase.Getters;
using static ToolControlOperations.EventLog.DbChange.MaintenanceTypeLogBuilder;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
	public static class MaintenanceTypeChangeLogger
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
			this WcfMaintenanceType update,
			WcfMaintenanceType old,
			LogInfo info)
		{
			var result = new List<WcfEventLog>();

			if (old == null)
			{
				// A new type with no custom text logs nothing at all, not even an empty Added
				// entry.
				if (update.CustomText != null)
				{
					var strings = CustomTextChangeLogger.LogActiveStrings(update.CustomText);
					foreach (CustomTextChangeInfo text in strings)
					{
						result.Add(Added(info.LogTime, info.EmployeeId, update.Id, text.Language, text.NewText));
					}
				}

				// Replacing old with an empty object keeps later code from dereferencing null;
				// nothing after this block reads it, so an added type only gets the Added entries
				// above.
				old = new WcfMaintenanceType() { CustomText = new WcfCustomText() };
			}
			else if (update.Delete)
			{
				if (old.CustomText != null)
				{
					var strings = CustomTextChangeLogger.LogActiveStrings(old.CustomText);
					foreach (CustomTextChangeInfo text in strings)
					{
						result.Add(Deleted(info.LogTime, info.EmployeeId, update.Id, text.Language, text.NewText));
					}
				}
			}
			else if (update.CustomText != null && old.CustomText != null)
			{
				var strings = CustomTextChangeLogger.LogChanges(update.CustomText, old.CustomText);
				foreach (CustomTextChangeInfo text in strings)
				{
					result.Add(NameChanged(info.LogTime, info.EmployeeId, update.Id, text.Language, text.OldText, text.NewText));
				}
			}

			return result;
		}
	}
}
