/*
 * Applies one audit type add, update or delete to the database, along with its location,
 * maintenance-type and status-type link sets, and collects the event logs these steps return.
 * ManageUpdate reads the stored row into mPreviousItem before writing. LogChanges compares the
 * update against that row, so it needs ManageUpdate to have run first. The mIsServiceDb flag
 * changes the flow: on the service database a delete of a missing id throws and a delete writes
 * its own event log, while on other databases unique fields are cleared first and a missing-row
 * delete is silently skipped.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers;

public class AuditTypeUpdater : IDbUpdateManager
{
	private readonly WcfAuditTypeUpdate mUpdate;

	/// <summary>
	/// Set only by ManageUpdate from the stored row with the update's id. It stays null before that
	/// call and when no row exists, and GetPreviousInfo then reports "(Empty)".
	/// </summary>
	private WcfAuditType mPreviousItem;

	private readonly bool mIsServiceDb;

	public ConditionLocations ConditionLocation { get; } = ConditionLocations.ServiceReceivedDeviceLocationInfo | ConditionLocations.ServiceReceivedNonDeviceLocationInfo | ConditionLocations.ServiceSentDeviceLocationInfo | ConditionLocations.ServiceSentNonDeviceLocationInfo | ConditionLocations.DeviceSentDeviceLocationInfo;

	/// <summary>
	/// Filled by ManageUpdate with the deletion event and the events returned by the link-table
	/// updates. This list is separate from what LogChanges returns.
	/// </summary>
	public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

	public AuditTypeUpdater(WcfAuditTypeUpdate update, bool isServiceDb)
	{
		mUpdate = update;
		mIsServiceDb = isServiceDb;
	}

	public string GetUpdateType()
	{
		return "AuditTypeUpdater";
	}

	public string GetUpdateInfo()
	{
		return mUpdate?.LogInfo() ?? "(Empty)";
	}

	public string GetPreviousInfo()
	{
		return mPreviousItem?.LogInfo() ?? "(Empty)";
	}

	public List<WcfEventLog> LogChanges(LogInfo logInfo)
	{
		// mPreviousItem is null until ManageUpdate runs, so calling this earlier compares the
		// update against nothing.
		return AuditTypeChangeLogger.LogChanges(mUpdate.AuditType, mPreviousItem, logInfo);
	}

	public List<ValidationError> Validate(LogInfo logInfo)
	{
		return WcfAuditTypeUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
	}

	public void ManageUpdate(LogInfo logInfo)
	{
		AuditTypeDb auditTypeDb = new AuditTypeDb(logInfo.DbConnection, mIsServiceDb);
		// Only non-service databases call this, with the update's id and name, and it runs before
		// the previous row is read and before Add or Update.
		if (!mIsServiceDb)
		{
			auditTypeDb.ClearUniqueFieldsNotAssignedToId(mUpdate.AuditType.Id, mUpdate.AuditType.Name);
		}
		WcfAuditTypeGetter wcfAuditTypeGetter = new WcfAuditTypeGetter(logInfo.DbConnection);
		mPreviousItem = wcfAuditTypeGetter.GetByPrimaryKey(mUpdate.AuditType.Id);
		// No stored row. A delete has nothing to remove, so the service database rejects it with
		// an exception and other databases return before any link table is touched. A non-delete
		// adds the row before its links are written below.
		if (mPreviousItem == null)
		{
			if (mUpdate.Delete)
			{
				if (mIsServiceDb)
				{
					throw new ArgumentException($"Cannot delete non-existing audit type id {mUpdate.AuditType.Id}");
				}
				return;
			}
			auditTypeDb.Add(mUpdate.AuditType);
		}
		else if (mUpdate.Delete)
		{
			// Empty arrays rather than null, so the three link updates below still run with no ids
			// for this audit type, before the row itself is deleted at the end.
			mUpdate.Locations = new int[0];
			mUpdate.MaintenanceTypes = new int[0];
			mUpdate.StatusTypes = new int[0];
			if (mIsServiceDb)
			{
				// The event takes the name from the stored row in mPreviousItem and is both
				// written to the event log table and kept in RecordedEvents.
				WcfEventLog wcfEventLog = AuditTypeLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.AuditType.Id, mPreviousItem.Name);
				EventLogDb eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
				eventLogDb.AddEventLog(wcfEventLog);
				RecordedEvents.Add(wcfEventLog);
			}
		}
		else
		{
			auditTypeDb.Update(mUpdate.AuditType);
		}
		// A null array skips that link set entirely. A non-null one, including the empty arrays
		// set for deletes, is passed with the audit type id, and the events it returns are
		// recorded.
		if (mUpdate.Locations != null)
		{
			AuditTypesLocationsDb auditTypesLocationsDb = new AuditTypesLocationsDb(logInfo.DbConnection);
			List<WcfEventLog> collection = auditTypesLocationsDb.UpdateLocationsForAuditType(mUpdate.AuditType.Id, mUpdate.Locations);
			RecordedEvents.AddRange(collection);
		}
		if (mUpdate.MaintenanceTypes != null)
		{
			AuditTypesMaintenanceTypesDb auditTypesMaintenanceTypesDb = new AuditTypesMaintenanceTypesDb(logInfo.DbConnection);
			List<WcfEventLog> collection2 = auditTypesMaintenanceTypesDb.UpdateMaintenanceTypesForAuditType(mUpdate.AuditType.Id, mUpdate.MaintenanceTypes);
			RecordedEvents.AddRange(collection2);
		}
		if (mUpdate.StatusTypes != null)
		{
			AuditTypesStatusTypesDb auditTypesStatusTypesDb = new AuditTypesStatusTypesDb(logInfo.DbConnection);
			List<WcfEventLog> collection3 = auditTypesStatusTypesDb.UpdateStatusTypesForAuditType(mUpdate.AuditType.Id, mUpdate.StatusTypes);
			RecordedEvents.AddRange(collection3);
		}
		// The row delete runs last, after its link sets were handled. mPreviousItem is non-null
		// here because a delete of a missing row has already returned or thrown.
		if (mUpdate.Delete)
		{
			auditTypeDb.Delete(mPreviousItem);
		}
	}
}
