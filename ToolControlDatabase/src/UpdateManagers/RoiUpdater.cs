/*
 * Updates a region-of-interest record that already exists, keyed by its ID. ManageUpdate loads the
 * stored record into mPreviousItem before writing, and GetPreviousInfo reads that afterwards.
 * Missing records are not inserted; the miss goes to the error log. Change logging produces no
 * events for this type, and validation looks only at the update itself.
 */
using System.Collections.Generic;
using Common;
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
	public class RoiUpdater : IDbUpdateManager
	{
		private readonly bool mUseDbIdentity;
		private readonly WcfRoi mUpdate;
		private WcfRoi mPreviousItem;
		private readonly bool mWritePendingUpdates;
		private readonly int mDeviceLocationId;

		/// <summary>
		/// Identifies this updater as the ROI source when conditions are evaluated.
		/// </summary>
		public ConditionLocations ConditionLocation { get; } = ConditionLocations.ROI;
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		public RoiUpdater(WcfRoi update, bool useDbIdentity, int deviceLocationId)
		{
			mUseDbIdentity = useDbIdentity;
			mUpdate = update;
			mWritePendingUpdates = !mUseDbIdentity;
			mDeviceLocationId = deviceLocationId;
		}

		public string GetUpdateType()
		{
			return "RoiUpdater";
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
			// No change events are produced, whatever ManageUpdate did.
			return new List<WcfEventLog>();
		}

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			// No database connection is passed, so the checks cover only the values carried in the
			// update.
			return WcfRoiValidator.Validate(mUpdate);
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			RoiDb db = new RoiDb(logInfo.DbConnection, mUseDbIdentity);
			// The lookup doubles as the existence test for the branch below.
			mPreviousItem = new WcfRoiGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ID);

			if (mPreviousItem != null)
			{
				// Roi now exists
				db.Update(mUpdate);
			}
			else
			{
				// Nothing is written for an unknown ID, so a new record cannot be created through
				// this updater.
				Log.Write(Log.Type.Error, $"Roi ID {mUpdate.ID} not found in db.  No update performed.");
			}
		}
	}
}
