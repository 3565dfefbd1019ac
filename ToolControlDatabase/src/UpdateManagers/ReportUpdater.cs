/*
 * Adds, updates or deletes a stored report depending on whether it already exists and on the
 * update's Delete flag. ManageUpdate reads the stored report into mPreviousItem first, and
 * LogChanges and GetPreviousInfo rely on that value, so they give the earlier state only after
 * ManageUpdate has run. Validation and storage both honour the identity flag passed at
 * construction.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
	public class ReportUpdater : IDbUpdateManager
	{
		public ConditionLocations ConditionLocation { get; } = ConditionLocations.REPORT_UPDATER;

		/// <summary>
		/// Returned by RecordedEvents; the same list instance is handed out on every read.
		/// </summary>
		private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		private WcfReport mUpdate;
		private WcfReport mPreviousItem;
		private readonly bool mUseDbIdentity;

		/// <summary>
		/// The identity flag defaults to false when only the report is given.
		/// </summary>
		public ReportUpdater(WcfReport update, bool useDbIdentity = false)
		{
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

		public string GetUpdateType()
		{
			return "ReportUpdater";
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
			return ReportChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		public List<WcfEventLog> RecordedEvents => mRecordedEvents;

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			return WcfReportUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			ReportDb db = new ReportDb(logInfo.DbConnection, mUseDbIdentity);
			// Loaded before any write so the branch below and later change logging both see the
			// row as it was.
			mPreviousItem = new WcfReportGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);

			// A new report is added only when Delete is not set; a delete for a report that is
			// not stored is skipped.
			if (mPreviousItem == null)
			{
				if (!mUpdate.Delete)
				{
					db.Add(mUpdate);
				}
			}
			else
			{
				if (mUpdate.Delete)
				{
					// Delete uses only the Id, so other fields in the update do not affect it.
					db.Delete(mUpdate.Id);
				}
				else
				{
					db.Update(mUpdate);
				}
			}
		}
	}
}
