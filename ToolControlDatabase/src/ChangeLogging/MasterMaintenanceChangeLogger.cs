using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.Getters;
using static ToolControlOperations.EventLog.DbChange.MasterMaintenanceLogBuilder;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
	public static class MasterMaintenanceChangeLogger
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
		/// <param name="useServiceDb">If the database used should be the service database and not the default database.</param>
		public static List<WcfEventLog> LogChanges(
			this WcfMasterMaintenance update,
			WcfMasterMaintenance old,
			LogInfo info,
			bool useServiceDb)
		{
			var result = new List<WcfEventLog>();

			// The maintenance type is read from info.DbConnection, so the type row must exist
			// there; a missing row or null CustomText would throw before any entry is built.
			// useServiceDb is not read here.
			var maintTypeGetter = new WcfMaintenanceTypeGetter(info.DbConnection, null, null);
			var type = maintTypeGetter.GetByPrimaryKey(update.MaintenanceTypeId);
			string maintenanceText = type.CustomText.ToString();

			if (old == null)
			{
				result.Add(Added(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText.ToString()));

				// Only Id is set, so every nullable threshold on old is null; any threshold set on
				// the new schedule differs and is logged with an empty old value after the Added
				// entry.
				old = new WcfMasterMaintenance { Id = update.Id };
			}

			// Each threshold is a nullable number compared with lifted !=, so null versus 0 counts
			// as a change. Null is written as an empty string, e.g. null to 5 logs "" and "5".
			if (update.OverdueDays != old.OverdueDays)
			{
				result.Add(OverdueDaysChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.OverdueDays.HasValue ? old.OverdueDays.Value.ToString() : string.Empty,
					update.OverdueDays.HasValue ? update.OverdueDays.Value.ToString() : string.Empty));
			}

			if (update.InitialOverdueDays != old.InitialOverdueDays)
			{
				result.Add(InitialOverdueDaysChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.InitialOverdueDays.HasValue ? old.InitialOverdueDays.Value.ToString() : string.Empty,
					update.InitialOverdueDays.HasValue ? update.InitialOverdueDays.Value.ToString() : string.Empty));
			}

			if (update.WarningDays != old.WarningDays)
			{
				result.Add(WarningDaysChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.WarningDays.HasValue ? old.WarningDays.Value.ToString() : string.Empty,
					update.WarningDays.HasValue ? update.WarningDays.Value.ToString() : string.Empty));
			}

			if (update.OverdueIssues != old.OverdueIssues)
			{
				result.Add(OverdueTimesIssuedsChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.OverdueIssues.HasValue ? old.OverdueIssues.Value.ToString() : string.Empty,
					update.OverdueIssues.HasValue ? update.OverdueIssues.Value.ToString() : string.Empty));
			}

			if (update.WarningIssues != old.WarningIssues)
			{
				result.Add(WarningTimesIssuedsChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.WarningIssues.HasValue ? old.WarningIssues.Value.ToString() : string.Empty,
					update.WarningIssues.HasValue ? update.WarningIssues.Value.ToString() : string.Empty));
			}

			if (update.OverdueUses != old.OverdueUses)
			{
				result.Add(OverdueUsesChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.OverdueUses.HasValue ? old.OverdueUses.Value.ToString() : string.Empty,
					update.OverdueUses.HasValue ? update.OverdueUses.Value.ToString() : string.Empty));
			}

			if (update.WarningUses != old.WarningUses)
			{
				result.Add(WarningUsesChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.WarningUses.HasValue ? old.WarningUses.Value.ToString() : string.Empty,
					update.WarningUses.HasValue ? update.WarningUses.Value.ToString() : string.Empty));
			}

			if (update.OverdueMaintCycles != old.OverdueMaintCycles)
			{
				result.Add(OverdueMaintenanceCyclesChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.OverdueMaintCycles.HasValue ? old.OverdueMaintCycles.Value.ToString() : string.Empty,
					update.OverdueMaintCycles.HasValue ? update.OverdueMaintCycles.Value.ToString() : string.Empty));
			}

			if (update.WarningMaintCycles != old.WarningMaintCycles)
			{
				result.Add(WarningMaintenanceCyclesChanged(
					info.LogTime, info.EmployeeId,
					update.MasterToolId, maintenanceText,
					old.WarningMaintCycles.HasValue ? old.WarningMaintCycles.Value.ToString() : string.Empty,
					update.WarningMaintCycles.HasValue ? update.WarningMaintCycles.Value.ToString() : string.Empty));
			}

			return result;
		}
	}
}
