/*
 * Adds, updates or deletes one customization and then keeps track of whom it applies to. With
 * mUseDbIdentity set, the update names a single employee or location. A different existing default
 * of the same customization type is queued as a pending update for active devices, and this
 * customization is then set or cleared as the default. Without that flag, the full employee and
 * location id lists are written as relationships. A delete clears both relationship sets, removes
 * the row and skips the rest. LogChanges relies on mPreviousItem, which only ManageUpdate sets.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers;

public class CustomizationUpdater : IDbUpdateManager
{
	private readonly WcfCustomizationUpdate mUpdate;

	private WcfCustomization mPreviousItem;

	/// <summary>
	/// Passed to both the validator and CustomizationDb. It also chooses between default-based and
	/// list-based relationship handling in ManageUpdate.
	/// </summary>
	private readonly bool mUseDbIdentity;

	public ConditionLocations ConditionLocation { get; } = ConditionLocations.ServiceSentDeviceLocationInfo | ConditionLocations.DeviceReceivedDeviceLocationInfo | ConditionLocations.DeviceReceivedNonDeviceLocationInfo;

	public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

	public CustomizationUpdater(WcfCustomizationUpdate update, bool useDbIdentity = false)
	{
		mUpdate = update;
		mUseDbIdentity = useDbIdentity;
	}

	public string GetUpdateType()
	{
		return "CustomizationUpdater";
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
		return CustomizationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
	}

	public List<ValidationError> Validate(LogInfo logInfo)
	{
		return WcfCustomizationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
	}

	public void ManageUpdate(LogInfo logInfo)
	{
		CustomizationDb customizationDb = new CustomizationDb(logInfo.DbConnection, mUseDbIdentity);
		WcfCustomizationGetter wcfCustomizationGetter = new WcfCustomizationGetter(logInfo.DbConnection);
		mPreviousItem = wcfCustomizationGetter.GetByPrimaryKey(mUpdate.Customization.ID);
		if (mPreviousItem == null)
		{
			// A missing row is added only when Delete is not set; a delete for a row that is not
			// stored is skipped.
			if (!mUpdate.Delete)
			{
				customizationDb.Add(mUpdate.Customization);
			}
		}
		else if (mUpdate.Delete)
		{
			// Relationships are cleared with null before the row is deleted.
			customizationDb.UpdateEmployeeRelationships(mUpdate.Customization, null);
			customizationDb.UpdateLocationRelationships(mUpdate.Customization, null);
			customizationDb.Delete(mUpdate.Customization.ID);
		}
		else
		{
			customizationDb.Update(mUpdate.Customization);
		}
		// Every delete stops here, including a delete of a row that was not stored.
		if (mUpdate.Delete)
		{
			return;
		}
		if (mUseDbIdentity)
		{
			// The employee takes precedence: when both EmployeeId and LocationId are set, only the
			// employee branch runs, and with neither set nothing more happens.
			if (mUpdate.EmployeeId.HasValue)
			{
				int? employeeDefaultIdForType = customizationDb.GetEmployeeDefaultIdForType(mUpdate.EmployeeId.Value, mUpdate.Customization.CustomizationType);
				// Example: employee 5 holds default 12 for this type and the update is
				// customization 20, so a pending update for 12 is queued. If the default is
				// already 20 or there is none, nothing is queued. This check runs before the
				// default is set or cleared.
				if (employeeDefaultIdForType.HasValue && employeeDefaultIdForType.Value != mUpdate.Customization.ID)
				{
					new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.CustomizationForEmployee, employeeDefaultIdForType.Value, logInfo.LogTime));
				}
				if (mUpdate.IsSetDefault)
				{
					customizationDb.SetEmployeeDefault(mUpdate.Customization, mUpdate.EmployeeId.Value);
				}
				else
				{
					customizationDb.ClearEmployeeDefault(mUpdate.Customization, mUpdate.EmployeeId.Value);
				}
			}
			else if (mUpdate.LocationId.HasValue)
			{
				int? locationDefaultIdForType = customizationDb.GetLocationDefaultIdForType(mUpdate.LocationId.Value, mUpdate.Customization.CustomizationType);
				if (locationDefaultIdForType.HasValue && locationDefaultIdForType.Value != mUpdate.Customization.ID)
				{
					// The location case queues the same PendingUpdateTypes value as the employee
					// case, carrying the location's former default id.
					new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.CustomizationForEmployee, locationDefaultIdForType.Value, logInfo.LogTime));
				}
				if (mUpdate.IsSetDefault)
				{
					customizationDb.SetLocationDefault(mUpdate.Customization, mUpdate.LocationId.Value);
				}
				else
				{
					customizationDb.ClearLocationDefault(mUpdate.Customization, mUpdate.LocationId.Value);
				}
			}
		}
		else
		{
			// List mode writes the complete EmployeeIds and LocationIds sets from the update.
			customizationDb.UpdateEmployeeRelationships(mUpdate.Customization, mUpdate.EmployeeIds);
			customizationDb.UpdateLocationRelationships(mUpdate.Customization, mUpdate.LocationIds);
		}
	}
}
