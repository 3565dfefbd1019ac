/*
 * Stores battery states either as a device's own report (EventLogInfo constructor) or for a given
 * device location (location-id constructor). In device mode, ManageUpdate first snapshots every
 * stored battery into mPreviousItem. It then replaces the table with the valid connected batteries
 * and queues a BatteryStatuses pending update for the device location. LogChanges matches the
 * report against that snapshot by slot and UPS slot to emit ejected, inserted and data-invalid
 * events, so it must run after ManageUpdate. In location mode, LogChanges returns an empty list
 * and ManageUpdate passes the whole list on for that location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers;

public class BatteryUpdater : IDbUpdateManager
{
	/// <summary>
	/// True only when built with EventLogInfo. It selects device behaviour in both LogChanges and
	/// ManageUpdate.
	/// </summary>
	private bool mIsDevice;

	private List<WcfBattery> mBatteryStatuses;

	/// <summary>
	/// Snapshot of all stored batteries taken just before the device write. It stays null in
	/// location mode, and LogChanges reads it without a null check.
	/// </summary>
	private List<WcfBattery> mPreviousItem;

	/// <summary>
	/// Used only in location mode. Device mode takes its location from mEventLogInfo instead.
	/// </summary>
	private int mDeviceLocationId;

	private EventLogInfo mEventLogInfo;

	public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceSentDeviceLocationInfo | ConditionLocations.ServiceReceivedDeviceLocationInfo;

	public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

	public BatteryUpdater(List<WcfBattery> batteryStatuses, int deviceLocationId)
	{
		mIsDevice = false;
		mBatteryStatuses = batteryStatuses;
		mDeviceLocationId = deviceLocationId;
	}

	public BatteryUpdater(List<WcfBattery> batteryStatuses, EventLogInfo eventInfo)
	{
		mIsDevice = true;
		mEventLogInfo = eventInfo;
		mBatteryStatuses = batteryStatuses;
	}

	public string GetPreviousInfo()
	{
		if (mPreviousItem != null)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (WcfBattery item in mPreviousItem)
			{
				stringBuilder.AppendLine(item.LogInfo());
			}
			return stringBuilder.ToString();
		}
		return "(Empty)";
	}

	public string GetUpdateInfo()
	{
		if (mBatteryStatuses != null)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (WcfBattery batteryStatus in mBatteryStatuses)
			{
				stringBuilder.AppendLine(batteryStatus.LogInfo());
			}
			return stringBuilder.ToString();
		}
		return "(Empty)";
	}

	public string GetUpdateType()
	{
		return "BatteryUpdater";
	}

	public List<WcfEventLog> LogChanges(LogInfo logInfo)
	{
		if (mIsDevice)
		{
			List<WcfEventLog> events = new List<WcfEventLog>();
			foreach (WcfBattery battery in mBatteryStatuses)
			{
				List<ValidationError> errors = WcfBatteryValidator.Validate(battery);
				// A disconnected battery never produces DataInvalid, even when validation fails. A
				// connected battery with errors gets one DataInvalid event per error and no insert
				// or eject event.
				if (battery.BatteryState != BatteryState.Disconnected && errors.Count > 0)
				{
					foreach (ValidationError error in errors)
					{
						events.Add(BatteryLogBuilder.DataInvalid(logInfo.LogTime, error.ToShortString(), mEventLogInfo));
					}
					continue;
				}
				// The match key is slot plus UPS slot. Example: the snapshot has battery A in slot
				// 2, UPS slot 0, and the report has battery B connected there; this gives
				// Ejected(A) then Inserted(B). The same serial gives no event, and a disconnected
				// report gives Ejected(A) only.
				WcfBattery previousBattery = mPreviousItem.FirstOrDefault((WcfBattery b) => b.Slot == battery.Slot && b.UpsSlot == battery.UpsSlot);
				if (previousBattery != null)
				{
					if (battery.BatteryState == BatteryState.Disconnected)
					{
						events.Add(BatteryLogBuilder.Ejected(logInfo.LogTime, previousBattery.SerialNumber, mEventLogInfo));
					}
					else if (battery.SerialNumber != previousBattery.SerialNumber)
					{
						events.Add(BatteryLogBuilder.Ejected(logInfo.LogTime, previousBattery.SerialNumber, mEventLogInfo));
						events.Add(BatteryLogBuilder.Inserted(logInfo.LogTime, battery.SerialNumber, mEventLogInfo));
					}
				}
				else if (battery.BatteryState != BatteryState.Disconnected)
				{
					events.Add(BatteryLogBuilder.Inserted(logInfo.LogTime, battery.SerialNumber, mEventLogInfo));
				}
			}
			return events;
		}
		return new List<WcfEventLog>();
	}

	public void ManageUpdate(LogInfo logInfo)
	{
		BatteryDb batteryDb = new BatteryDb(logInfo.DbConnection);
		if (mIsDevice)
		{
			// The snapshot must come before DeleteAll, because LogChanges needs the old state once
			// the table has been rewritten.
			mPreviousItem = batteryDb.GetListOfAll();
			batteryDb.DeleteAll();
			// Only connected batteries that pass validation are written back. Invalid ones are
			// logged and dropped, so afterwards the table holds just the valid connected
			// batteries.
			foreach (WcfBattery item in mBatteryStatuses.Where((WcfBattery batt) => batt.BatteryState != BatteryState.Disconnected))
			{
				List<ValidationError> list = WcfBatteryValidator.Validate(item);
				if (list.Count == 0)
				{
					batteryDb.Add(item);
					continue;
				}
				Log.Write(Log.Type.Info, "Invalid connected battery: " + string.Join(",", list) + "\n " + item.LogInfo());
			}
			PendingUpdateDb pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
			// One pending update with id 0, tagged with the device location from the event info.
			pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.BatteryStatuses, 0, logInfo.LogTime)
			{
				LocationId = mEventLogInfo.DeviceLocationId
			});
		}
		else
		{
			batteryDb.UpdateBatteryStatesForLocation(mDeviceLocationId, mBatteryStatuses);
		}
	}

	public List<ValidationError> Validate(LogInfo logInfo)
	{
		List<ValidationError> list = new List<ValidationError>();
		// A null list yields no errors. Unlike ManageUpdate, disconnected batteries are validated
		// here too.
		if (mBatteryStatuses != null)
		{
			foreach (WcfBattery batteryStatus in mBatteryStatuses)
			{
				list.AddRange(WcfBatteryValidator.Validate(batteryStatus));
			}
		}
		return list;
	}
}
