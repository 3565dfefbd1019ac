/*
 * Adds, updates or deletes the stored token for one employee. Validate loads every stored token
 * into mExistingTokens, and ManageUpdate reuses that cache to find the previous token; if Validate
 * has not run, it reads by employee id instead. LogChanges compares against mPreviousItem, which
 * ManageUpdate sets.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers;

public class EmployeeTokenUpdater : IDbUpdateManager
{
	private WcfEmployeeToken mUpdate;

	private WcfEmployeeToken mPreviousItem;

	private List<WcfEmployeeToken> mExistingTokens;

	public ConditionLocations ConditionLocation => ConditionLocations.ServiceSentNonDeviceLocationInfo | ConditionLocations.DeviceReceivedNonDeviceLocationInfo;

	/// <summary>
	/// Each read returns a new empty list, so nothing added to it is kept.
	/// </summary>
	public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

	public EmployeeTokenUpdater(WcfEmployeeToken update)
	{
		mUpdate = update;
	}

	public string GetPreviousInfo()
	{
		return mPreviousItem?.LogInfo() ?? "(Empty)";
	}

	public string GetUpdateInfo()
	{
		return mUpdate.LogInfo();
	}

	public string GetUpdateType()
	{
		return "EmployeeTokenUpdater";
	}

	public List<WcfEventLog> LogChanges(LogInfo logInfo)
	{
		return EmployeeTokenChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
	}

	public void ManageUpdate(LogInfo logInfo)
	{
		EmployeeTokensDb employeeTokensDb = new EmployeeTokensDb(logInfo.DbConnection);
		if (mExistingTokens == null)
		{
			mPreviousItem = employeeTokensDb.GetByEmployeeId(mUpdate.EmployeeId);
		}
		else
		{
			mPreviousItem = mExistingTokens.FirstOrDefault((WcfEmployeeToken t) => t.EmployeeId == mUpdate.EmployeeId);
		}
		// The delete is keyed on the employee id and runs whether or not a previous token was
		// found.
		if (mUpdate.IsDeleted)
		{
			employeeTokensDb.Delete(mUpdate.EmployeeId);
		}
		else if (mPreviousItem == null)
		{
			employeeTokensDb.Add(mUpdate);
		}
		else
		{
			employeeTokensDb.Update(mUpdate);
		}
	}

	public List<ValidationError> Validate(LogInfo logInfo)
	{
		mExistingTokens = new EmployeeTokensDb(logInfo.DbConnection).GetListOfAll();
		return WcfEmployeeTokenValidator.Validate(mUpdate, mExistingTokens);
	}
}
