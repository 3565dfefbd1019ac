/*
 * Receives the WCF duplex callbacks for an admin client or a device, and turns most of them into
 * an updater object that runs through one shared ExecuteUpdater path. That path logs the update
 * and validates it if asked. It then applies the update using a LogInfo built from the display
 * manager's connection string, and wraps failures as ToolControlException. A few callbacks only
 * publish an event on the shared event manager instead. Whether an instance is a device is fixed
 * by the constructor's serial number, and device-only callbacks throw NotSupportedException on an
 * admin instance.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.Certifications;
using ToolControlGUI.Parameters;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.Employees.Shifts;
using ToolControlGUI.History;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.Locations.Devices;
using ToolControlGUI.Locations.LocalFileServers;
using ToolControlGUI.Locations.Profiles;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.Locations.ToolQuantityMonitors;
using ToolControlGUI.LocationGenerics;
using ToolControlGUI.MasterTools;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.MasterTools.Units;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DefaultTools;
using ToolControlGUI.Tools.Pockets;
using ToolControlGUI.Tools.StatusTypes;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlGUI.ToolKiosk.Compartments;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Customizations;
using ToolControlGUI.UserDefinedFields;

namespace ToolControlGUI.ServiceInterface
{
	/// <summary>
	/// With UseSynchronizationContext off, WCF does not marshal these callbacks onto the UI
	/// context, so handlers run on WCF threads. The unlimited MaxItemsInObjectGraph lets large
	/// update lists deserialize.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false, MaxItemsInObjectGraph = int.MaxValue)]
	public class ServiceCallbacks : IAdminClientServiceCallback, IDeviceServiceCallback
	{
		/// <summary>
		/// Supplies the connection string, event manager, device event info and user-defined field
		/// cache that every handler draws on.
		/// </summary>
		private readonly IDisplayManagerInfo mInfo;
		/// <summary>
		/// Holds "ADMIN" in admin mode; OnDeviceUpdated compares incoming device serial numbers
		/// against it.
		/// </summary>
		private readonly string mMySerialNumber;
		private readonly bool mIsDevice;
		/// <summary>
		/// Optional; may be null, which is why it is invoked with the null-conditional operator.
		/// </summary>
		private readonly Action<ConditionLocations, ConditionInfo> mSetResult;

		public ServiceCallbacks(IDisplayManagerInfo info, string mySerialNumber = null, Action<ConditionLocations, ConditionInfo> setResult = null)
		{
			mInfo = info;
			mSetResult = setResult;

			// A missing serial number selects admin mode; any non-null value, even empty, makes
			// this instance a device.
			if (mySerialNumber == null)
			{
				mMySerialNumber = "ADMIN";
				mIsDevice = false;
			}
			else
			{
				mMySerialNumber = mySerialNumber;
				mIsDevice = true;
			}
		}

		/// <summary>
		/// Default path for plain updates: no responsible employee (-1), event logs not saved, no
		/// validation, and the result is reported through mSetResult.
		/// </summary>
		protected virtual void ExecuteUpdater(IGuiUpdaterManager manager)
		{
			ExecuteUpdater(manager, -1, false, true);
		}

		/// <summary>
		/// Shared execution path: responsibleEmployeeId goes into LogInfo, saveEventLogs is passed
		/// to ManageUpdate, and validate runs ValidateUpdate first.
		/// </summary>
		private void ExecuteUpdater(IGuiUpdaterManager manager, int responsibleEmployeeId, bool saveEventLogs, bool setCommResult, bool validate=false)
		{
			// The result callback is handed to TryCallbackRequest only when setCommResult is true,
			// so device-local changes that pass false never reach mSetResult.
			ServiceOperationWrapper.TryCallbackRequest(ConditionLocations.DeviceUpdate, setCommResult ? cInfo => { mSetResult?.Invoke(ConditionLocations.DeviceUpdate, cInfo); } : null, () =>
				{
					try
					{
						Log.Write(manager.GetUpdateType() + ": " + manager.GetUpdateInfo());
						// Validation happens before the LogInfo is built, so a rejected update
						// writes nothing through ManageUpdate.
						if (validate)
							manager.ValidateUpdate(mInfo.DbConnectionString);
						var logInfo = new LogInfo(mInfo.DbConnectionString, responsibleEmployeeId, DateTime.UtcNow);

						manager.ManageUpdate(logInfo, mInfo.EventManager, saveEventLogs);
					}
					catch (Exception ex)
					{
						// Logs the manager's previous info so the state before the failed update
						// can be seen.
						Log.Write(Log.Type.Error, $"Update request failed. Previous = {manager.GetPreviousInfo()}\n {ex}");
						// An existing ToolControlException keeps its own condition. Any other
						// exception becomes FailedUpdate at the manager's condition location, with
						// the update info added after the message.
						if (ex is ToolControlException)
							throw;
						throw new ToolControlException(new ConditionInfo(ConditionCodes.FailedUpdate, manager.ConditionLocation, ex.Message + "\n" + manager.GetUpdateInfo()));
					}
				});
		}

		#region Service Callbacks

		public void OnCertificationUpdated(WcfCertification update)
		{
			ExecuteUpdater(new CertificationGuiUpdater(update));
		}
		public void OnDefaultToolsUpdated(List<WcfDefaultTool> updateList)
		{
			ExecuteUpdater(new DefaultToolGuiUpdater(updateList));
		}
		public void OnDeviceUpdated(WcfDeviceUpdate update)
		{
			// Only this machine's own device record has its PC, OS and hardware info cleared
			// before the updater sees it. The incoming object is changed in place, and a null
			// update or device simply fails the comparison.
			if (update?.Device?.SerialNumber == mMySerialNumber)
			{
				update.Device.PcInfo = null;
				update.Device.OsVersion = null;
				update.Device.HwInfo = null;
			}
			// The third argument is true in admin mode and false on a device.
			ExecuteUpdater(new DeviceGuiUpdater(update, mMySerialNumber, !mIsDevice, mInfo.UserDefinedFieldCache));
		}
		public void OnDeviceDrawerSyncUpdated(WcfDeviceDrawerSyncInfo update)
		{
			ExecuteUpdater(new DeviceDrawerSyncGuiUpdater(update));
		}
		public void OnEmployeeUpdated(WcfEmployeeUpdate update)
		{
			ExecuteUpdater(new EmployeeGuiUpdater(update, null));
		}

		/// <summary>
		/// Event logs are only published to subscribers here, not applied through an updater.
		/// </summary>
		public void OnEventLogsUpdated(WcfEventLog[] updateArray)
		{
			mInfo.EventManager.GetEvent<EventUpdateEvent>().Publish(updateArray);
		}
		public void OnFileTransferRequest(WcfFileTransferRequest request)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			// Runs with no responsible employee (-1) on the default reporting path.
			var response = new FileTransferGuiRequester(request, -1);
			ExecuteUpdater(response);
		}
		public void OnFileTransferComplete(WcfFileTransferRequest request)
		{
			mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Publish(new[] { request });
		}
		public void OnGroupUpdated(WcfGroupUpdate update)
		{
			ExecuteUpdater(new GroupGuiUpdater(update));
		}
		/// <summary>
		/// Rebuilds the issued-tool record from the local database, applies only the arguments that
		/// are non-null, then runs it as a validated local tool change.
		/// </summary>
		public void OnIssuedToolChangeUpdate(int toolId, int? employeeId, int? locationId, int? locationIdToClear, DateTime? issuedTime, int respEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			WcfIssuedTool tool;
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				var updInfo = new IssuedToolDb(conn);
				tool = updInfo.GetById(toolId);
			}
			// A tool with no issued record is logged and skipped without reporting any result.
			if (tool == null)
			{
				Log.Write($"Ignoring update request for not issued tool: toolId={toolId}");
				return;
			}

			if (issuedTime != null)
				tool.IssuedTime = issuedTime.Value;
			if (employeeId != null)
				tool.EmployeeId = employeeId.Value;
			// Clearing happens before locationId is applied. For example, locationIdToClear=5 with
			// the tool at 5 and locationId=8 leaves the tool at 8 with no generic. If the tool is
			// at 7, only the move to 8 happens.
			if (locationIdToClear != null && tool.LocationId == locationIdToClear)
			{
				tool.LocationId = null;
				tool.GenericId = null;
			}
			if (locationId != null)
			{
				// Zero or a negative id removes the location, and the generic id is cleared in
				// every case once locationId is given.
				if (locationId <= 0)
					tool.LocationId = null;
				else
					tool.LocationId = locationId;

				tool.GenericId = null;
			}

			var updates = new List<WcfToolChangeUpdate>
			{
				new WcfToolChangeUpdate(toolId, null,
					new WcfIssuedToolUpdate(tool, respEmpId))
			};

			// Event context comes from this device's location, not from the caller.
			var eventLogInfo = new EventLogInfo
			{
				DeviceLocationId = mInfo.EventInfo.DeviceLocationId,
				DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId
			};
			var updater = new ToolChangeLocalUpdater(updates, eventLogInfo, mInfo.UserDefinedFieldCache);
			// Saves event logs, reports the result and validates, charged to respEmpId.
			ExecuteUpdater(updater, respEmpId, true, true, true);
		}
		public void OnLocalFileServerUpdated(WcfLocalFileServer update)
		{
			ExecuteUpdater(new LocalFileServerGuiUpdater(update));
		}
		public void OnLocationUpdated(WcfLocationUpdate update)
		{
			// -2 is passed when no device event info is available, as in admin mode.
			ExecuteUpdater(new LocationGuiUpdater(update, mIsDevice, mInfo.UserDefinedFieldCache, mInfo.EventInfo?.DeviceLocationId ?? -2));
		}
		public void OnLocationContactUpdated(WcfIdRelation update)
		{
			ExecuteUpdater(new LocationContactGuiUpdater(update));
		}
		public void OnLocationGenericUpdate(WcfLocationGeneric update)
		{
			ExecuteUpdater(new LocationGenericGuiUpdater(update));
		}
		public void OnLocationTemplateUpdated(WcfTemplateUpdate update)
		{
			ExecuteUpdater(new TemplateGuiUpdater(update));
		}
		public void OnMaintenanceTypeUpdated(WcfMaintenanceType update)
		{
			ExecuteUpdater(new MaintenanceTypeGuiUpdater(update));
		}
		public void OnMasterToolsUpdated(List<WcfMasterToolUpdate> updateList)
		{
			// On a device the updater gets the device location and event logs are saved. Admin
			// mode uses the default path with no location.
			if (mIsDevice)
				ExecuteUpdater(new MasterToolGuiUpdater(updateList, mInfo.EventInfo.DeviceLocationId,
					mInfo.UserDefinedFieldCache, null), -1, true, true);
			else
				ExecuteUpdater(new MasterToolGuiUpdater(updateList, null, mInfo.UserDefinedFieldCache, null));
		}
		public void OnNotificationsUpdated(WcfNotificationUpdate update)
		{
			ExecuteUpdater(new NotificationGuiUpdater(update));
		}
		public void OnParametersUpdated(WcfServiceParameters update)
		{
			ExecuteUpdater(new ServiceParameterGuiUpdater(update, null));
		}
		public void OnProfileUpdated(WcfProfile update)
		{
			ExecuteUpdater(new ProfilesGuiUpdater(update));
		}
		public void OnProfilesGrantingUpdated(WcfProfilesGrantingUpdate update)
		{
			ExecuteUpdater(new ProfilesGrantingGuiUpdater(update));
		}
		public void OnReportUpdated(WcfReport update)
		{
			ExecuteUpdater(new ReportGuiUpdater(update));
		}
		public void OnScheduledReportsUpdated(WcfScheduledReport update)
		{
			ExecuteUpdater(new ScheduledReportGuiUpdater(update));
		}
		public void OnShiftUpdated(WcfShift update)
		{
			ExecuteUpdater(new ShiftGuiUpdater(update));
		}
		public void OnStatusTypeUpdated(WcfStatusType update)
		{
			ExecuteUpdater(new StatusTypeGuiUpdater(update));
		}
		public void OnToolUpdated(WcfToolUpdate update)
		{
			ExecuteUpdater(new ToolGuiUpdater(update, mInfo.UserDefinedFieldCache));
		}
		public void OnToolChangeUpdate(List<WcfToolChangeUpdate> updates, int respEmpId, EventLogInfo eventLogInfo)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			// Overwrites the caller's device location fields in place; a null eventLogInfo throws
			// here.
			eventLogInfo.DeviceLocationId = mInfo.EventInfo.DeviceLocationId;
			eventLogInfo.DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId;
			var updater = new ToolChangeLocalUpdater(updates, eventLogInfo, mInfo.UserDefinedFieldCache);
			// Validated and logged, but the result is not sent through mSetResult.
			ExecuteUpdater(updater, respEmpId, true, false, true);
		}
		public void OnToolInstanceMasterUpdate(int toolId, int newMasterToolId, int respEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			var updater = new ToolInstanceMasterToolGuiUpdater(toolId, newMasterToolId, mInfo.EventInfo, mInfo.UserDefinedFieldCache);
			ExecuteUpdater(updater, respEmpId, true, false, true);
		}
		public void OnPocketUpdated(WcfPocket update)
		{
			ExecuteUpdater(new PocketGuiUpdater(update));
		}
		public void OnPocketChangeUpdate(WcfPocket update, int respEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			ExecuteUpdater(new PocketChangeLocalUpdater(update), respEmpId, true, false, true);
		}
		public void OnToolResponsibilityUpdate(WcfToolResponsibilityUpdate update, int respEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			// Event logs are saved only when the update is releasing. The pulse event with false
			// is published after the update call.
			ExecuteUpdater(new ToolResponsibilityLocalUpdater(update, mInfo.EventInfo.DeviceLocationId, mInfo.UserDefinedFieldCache), respEmpId, update.IsReleasing, false, true);

			mInfo.EventManager.GetEvent<ServiceConnectionPulseEvent>().Publish(false);
		}
		public void OnToolResponsibilityUpdateComplete(int toolId, int deviceLocationId)
		{
			mInfo.EventManager.GetEvent<ToolResponsibilityUpdateEvent>().Publish(toolId);
		}
		public void OnUnitUpdated(WcfUnit update)
		{
			ExecuteUpdater(new UnitsGuiUpdater(update));
		}
		public void OnVerificationUpdated(WcfVerificationUpdate update)
		{
			ExecuteUpdater(new VerificationGuiUpdater(update, null));
		}
		public void OnLocationTreeUpdated(WcfLocationClosure[] update)
		{
			ExecuteUpdater(new LocationTreeGuiUpdater(update));
		}
		public void OnAuditTypeUpdated(WcfAuditTypeUpdate update)
		{
			ExecuteUpdater(new AuditTypeGuiUpdater(update));
		}
		public void OnCustomizationUpdated(WcfCustomizationUpdate update)
		{
			ExecuteUpdater(new CustomizationGuiUpdater(update));
		}
		public void OnUserDefinedFieldUpdated(WcfUserDefinedField update)
		{
			ExecuteUpdater(new UserDefinedFieldGuiUpdater(update));
		}
		public void OnSeatAttendantLoginRequest(int respEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			var eventInfo = new EventLogInfo
			{
				DeviceLocationId = mInfo.EventInfo.DeviceLocationId,
				DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId,
				CurrentEmployeeId = respEmpId
			};
			// An attendant login is recorded as a single access event log, saved under the
			// responsible employee without validation.
			var eventLog = AccessLogBuilder.ToolCribAttendantLogin(eventInfo);
			ExecuteUpdater(new EventLogGuiUpdater(new List<WcfEventLog> { eventLog }), respEmpId, true, false);
		}
		public void OnSeatAttendantLogoutRequest(int respEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			var eventInfo = new EventLogInfo
			{
				DeviceLocationId = mInfo.EventInfo.DeviceLocationId,
				DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId,
				CurrentEmployeeId = respEmpId
			};
			// Mirrors the login handler with a logout access event.
			var eventLog = AccessLogBuilder.ToolCribAttendantLogout(eventInfo);
			ExecuteUpdater(new EventLogGuiUpdater(new List<WcfEventLog> { eventLog }), respEmpId, true, false);
		}
		public void OnSeatSessionStartRequest(EventLogInfo eventInfo, int sessionEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			// The caller's event info is stamped with this device's location before the log is
			// built.
			eventInfo.DeviceLocationId = mInfo.EventInfo.DeviceLocationId;
			eventInfo.DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId;
			var eventLog = AccessLogBuilder.SessionStarted(eventInfo, sessionEmpId, null);
			var updater = new EventLogGuiUpdater(new List<WcfEventLog>{eventLog});
			// CurrentEmployeeId must be set; otherwise Value throws before anything is stored.
			ExecuteUpdater(updater, eventInfo.CurrentEmployeeId.Value, true, false);
		}
		public void OnSeatSessionCompleteRequest(EventLogInfo eventInfo, int sessionEmpId)
		{
			if (!mIsDevice)
				throw new NotSupportedException();
			eventInfo.DeviceLocationId = mInfo.EventInfo.DeviceLocationId;
			eventInfo.DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId;
			var eventLog = AccessLogBuilder.SessionCompleted(eventInfo, sessionEmpId);
			var updater = new EventLogGuiUpdater(new List<WcfEventLog> { eventLog });
			// As in session start, a missing CurrentEmployeeId throws before the event log is
			// stored.
			ExecuteUpdater(updater, eventInfo.CurrentEmployeeId.Value, true, false);

			// After the completion log is stored, the pending-update table receives an AllPending
			// entry for this session. It is stamped with the completion event's time and this
			// device's location, and SessionID must be non-null.
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				new PendingUpdateDb(conn).UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.AllPending, eventInfo.SessionID.Value, eventLog.EventTime)
				{
					LocationId = mInfo.EventInfo.DeviceLocationId
				});
			}
		}
		public void OnToolQuantityMonitorUpdated(WcfToolQuantityMonitor update)
		{
			ExecuteUpdater(new ToolQuantityMonitorGuiUpdater(update));
		}

		public void OnCompartmentUpdated(List<WcfCompartmentUpdate> update)
		{
			// The second argument is null here, as in other admin-style updaters.
			ExecuteUpdater(new CompartmentGuiUpdater(update, null));
		}

		#endregion		
	}
}
