/*
 * Updates a pocket that already exists in the database and, when asked to, queues a pending update
 * so devices pick up the change. Pockets not found are never inserted; the miss is written to the
 * error log instead. ManageUpdate loads the stored pocket into mPreviousItem, which
 * GetPreviousInfo and LogChanges read afterwards. When the database supplies identities, change
 * logging is skipped.
 */
using System;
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
	public class PocketUpdater : IDbUpdateManager
	{
		private readonly bool mUseDbIdentity;
		private readonly WcfPocket mUpdate;
		private WcfPocket mPreviousItem;
		/// <summary>
		/// Set by the caller; when true, each successful update also writes a pending-update record
		/// for the pocket's location.
		/// </summary>
		private readonly bool mWritePendingUpdates;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.POCKET_UPDATE_SERVICE;
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		public PocketUpdater(WcfPocket update, bool useDbIdentity, bool writePendingUpdates)
		{
			mUseDbIdentity = useDbIdentity;
			mUpdate = update;
			mWritePendingUpdates = writePendingUpdates;
		}

		public string GetUpdateType()
		{
			return "PocketUpdater";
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
			// With database-assigned identity no change events are produced at all.
			if (mUseDbIdentity)
			{
				return new List<WcfEventLog>();
			}

			// The location passed on is the parent location chosen for logging, not the pocket's
			// own LocationID.
			int newLocationIdForLoggingOnly = new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(mUpdate.LocationID);
			// Null when no tool is tied to this pocket; the logger receives that null as is.
			int? pocketsAssociatedToolId = new WcfToolGetter(logInfo.DbConnection).GetByPocketId(mUpdate.ID)?.ID;

			return PocketChangeLogger.LogChanges(mUpdate, mPreviousItem, newLocationIdForLoggingOnly, pocketsAssociatedToolId, logInfo);
		}

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			// The connection and identity flag are passed so the validator can check against
			// stored data.
			return WcfPocketValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			PocketsDb db = new PocketsDb(logInfo.DbConnection, mUseDbIdentity);
			mPreviousItem = new WcfPocketGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ID);

			if (mPreviousItem != null)
			{
				// Pocket now exists
				db.Update(mUpdate);

				if (mWritePendingUpdates)
				{
					// The timestamp is taken in UTC when the record is built, just after the
					// pocket row is updated.
					WcfPendingUpdate pendingUpdate = new WcfPendingUpdate
					{
						UpdateId = mUpdate.ID,
						TimeUpdated = DateTime.UtcNow,
						LocationId = mUpdate.LocationID,
						UpdateType = PendingUpdateTypes.Pocket
					};

					PendingUpdateDb pendingDb = new PendingUpdateDb(logInfo.DbConnection);
					pendingDb.UpdateForDevice(pendingUpdate);
				}
			}
			else
			{
				// Nothing is written and no pending update is queued when the pocket is missing.
				Log.Write(Log.Type.Error, $"Pocket ID {mUpdate.ID} not found in db.  No update performed.");
			}
		}
	}
}
