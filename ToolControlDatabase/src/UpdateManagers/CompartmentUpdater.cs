/*
 * Applies a batch of compartment updates, each keyed by location and compartment number, by
 * deleting, adding or updating whatever row is stored at that key. ManageUpdate records each row
 * it finds in mPreviousItem, and LogChanges pairs updates with those rows, so it must run after
 * ManageUpdate; on the service database LogChanges returns nothing. An add or update that throws a
 * DbException is retried with ToolID cleared. The original is then reapplied after the whole
 * batch, so a tool still held by a compartment processed later can move. Every tool id seen,
 * incoming or stored, ends up in AssociatedToolIds, and device databases queue a pending update
 * per compartment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;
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

public class CompartmentUpdater : IDbUpdateManager
{
	private readonly List<WcfCompartmentUpdate> mUpdate;

	/// <summary>
	/// Starts empty rather than null, so before ManageUpdate runs GetPreviousInfo returns an empty
	/// string.
	/// </summary>
	private readonly List<WcfCompartment> mPreviousItem = new List<WcfCompartment>();

	private readonly bool mIsServiceDb;

	/// <summary>
	/// True only for the EventLogInfo constructor, which also forces mIsServiceDb to false. Both
	/// flags are passed to CompartmentDb.
	/// </summary>
	private readonly bool mIsDeviceDb;

	private readonly EventLogInfo mEventLogInfo;

	public ConditionLocations ConditionLocation { get; } = ConditionLocations.ServiceReceivedDeviceLocationInfo | ConditionLocations.ServiceReceivedNonDeviceLocationInfo | ConditionLocations.DeviceSentDeviceLocationInfo | ConditionLocations.ServiceSentDeviceLocationInfo;

	public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

	/// <summary>
	/// Distinct non-null tool ids from the incoming updates and from the rows they replaced. It is
	/// filled at the end of ManageUpdate.
	/// </summary>
	public List<int> AssociatedToolIds { get; } = new List<int>();

	public CompartmentUpdater(List<WcfCompartmentUpdate> update, bool isServiceDb)
	{
		mUpdate = update;
		mIsServiceDb = isServiceDb;
		mIsDeviceDb = false;
	}

	public CompartmentUpdater(List<WcfCompartmentUpdate> update, EventLogInfo eventLogInfo)
	{
		mUpdate = update;
		mIsServiceDb = false;
		mIsDeviceDb = true;
		mEventLogInfo = eventLogInfo;
	}

	public string GetUpdateType()
	{
		return "CompartmentUpdater";
	}

	public string GetUpdateInfo()
	{
		if (mUpdate == null)
		{
			return "(Empty)";
		}
		return string.Join(";", mUpdate.Select((WcfCompartmentUpdate u) => u.LogInfo()));
	}

	public string GetPreviousInfo()
	{
		if (mPreviousItem == null)
		{
			return "(Empty)";
		}
		return string.Join(";", mPreviousItem.Select((WcfCompartment u) => u.LogInfo()));
	}

	public List<WcfEventLog> LogChanges(LogInfo logInfo)
	{
		if (mIsServiceDb)
		{
			return new List<WcfEventLog>();
		}
		// Each update is paired with the compartment that held the same number and location before
		// the change; that previous state comes from mPreviousItem, which ManageUpdate fills before
		// applying each change.
		return mUpdate.SelectMany((WcfCompartmentUpdate update) => CompartmentChangeLogger.LogChanges(update, mPreviousItem.FirstOrDefault((WcfCompartment item) => item.CompartmentNumber == update.CompartmentNumber && item.LocationID == update.LocationID), mEventLogInfo, logInfo?.LogTime)).ToList();
	}

	public List<ValidationError> Validate(LogInfo logInfo)
	{
		return WcfCompartmentUpdateValidator.Validate(mUpdate);
	}

	public void ManageUpdate(LogInfo logInfo)
	{
		WcfCompartmentGetter wcfCompartmentGetter = new WcfCompartmentGetter(logInfo.DbConnection);
		CompartmentDb db = new CompartmentDb(logInfo.DbConnection, mIsServiceDb, mIsDeviceDb);
		// Updates that had to be written without their ToolID. Each is written again with its tool
		// once the main loop has finished.
		List<WcfCompartment> conflictingToolIdUpdates = new List<WcfCompartment>();
		// Starts with the incoming tool ids, and the loop appends each stored row's tool. Example:
		// an update putting tool 7 in compartment 2, where tool 3 was stored, gives [7, 3], which
		// becomes {7, 3} in AssociatedToolIds.
		List<int?> toolIds = mUpdate.Select((WcfCompartmentUpdate u) => u.ToolID).ToList();
		foreach (WcfCompartmentUpdate item in mUpdate)
		{
			WcfCompartment wcfCompartment = wcfCompartmentGetter.GetByDeviceLocationAndCompartmentNumber(item.LocationID, item.CompartmentNumber);
			toolIds.Add(wcfCompartment?.ToolID);
			if (wcfCompartment != null)
			{
				mPreviousItem.Add(wcfCompartment);
			}
			if (item.IsDeleting)
			{
				if (wcfCompartment == null)
				{
					Log.Write("Ignoring request to delete non-existing item: " + item.LogInfo());
					continue;
				}
				// On an id mismatch, the error is logged but the stored row's id is deleted
				// anyway.
				if (wcfCompartment.ID != item.ID)
				{
					Log.Write(Log.Type.Error, $"Unexpected ID mismatch ... deleting existing: Existing={wcfCompartment.ID}, Update={item.ID}");
				}
				db.Delete(wcfCompartment.ID);
			}
			else if (wcfCompartment == null)
			{
				// Device databases take a fresh local id from the getter before adding. Other
				// databases keep the id the update carries.
				if (mIsDeviceDb)
				{
					item.ID = wcfCompartmentGetter.GetNextAvailableLocalId();
				}
				ExecuteDbChange(item, db.Add);
			}
			else
			{
				// The stored id wins, so the update overwrites the existing row instead of
				// addressing a different one.
				if (wcfCompartment.ID != item.ID)
				{
					Log.Write(Log.Type.Error, $"Unexpected ID mismatch ... updating existing: Existing={wcfCompartment.ID}, Update={item.ID}");
					item.ID = wcfCompartment.ID;
				}
				ExecuteDbChange(item, db.Update);
			}
		}
		// Second pass. Each conflicting update goes through db.Update with its original ToolID,
		// after every compartment in the batch has been written. Nothing catches a DbException
		// thrown here.
		conflictingToolIdUpdates.ForEach(delegate(WcfCompartment update)
		{
			db.Update(update);
		});
		AssociatedToolIds.AddRange((from id in toolIds
			where id.HasValue
			select id.Value).Distinct());
		if (mIsDeviceDb)
		{
			// One CompartmentUpdate pending entry per update in the batch, deletes and skipped
			// deletes included, each tagged with the device location.
			List<WcfPendingUpdate> updates = (from update in mUpdate
				select new WcfPendingUpdate(PendingUpdateTypes.CompartmentUpdate, update.CompartmentNumber, logInfo.LogTime)
				{
					LocationId = mEventLogInfo.DeviceLocationId
				}).ToList();
			new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(updates, logInfo.LogTime);
		}
		// Local function that shares conflictingToolIdUpdates with the loop and the second pass.
		void ExecuteDbChange(WcfCompartmentUpdate update, Action<WcfCompartment> dbChange)
		{
			try
			{
				dbChange(update);
			}
			catch (DbException ex)
			{
				Log.Write("Probable ToolID conflict detected " + ex.Message + ": " + update.LogInfo());
				conflictingToolIdUpdates.Add(update);
				// The clone has ToolID cleared so the row can be written without the tool. Its ID
				// is copied back so the later reapply through db.Update targets the row just
				// written.
				WcfCompartmentUpdate wcfCompartmentUpdate = update.Clone();
				wcfCompartmentUpdate.ToolID = null;
				dbChange(wcfCompartmentUpdate);
				update.ID = wcfCompartmentUpdate.ID;
			}
		}
	}
}
