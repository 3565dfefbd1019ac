/*
 * Handles each user scan. If any routing request is active, the most recently added one gets the
 * scan. Otherwise the badge is compared with the current employee, looked up in the database and
 * checked for the Device_LogIn and Device_LDAPint8 permissions, and then a login-start event
 * carries the employee. Routing requests arrive as events, and the ignore-scans event is turned
 * into one. Dispose unsubscribes all three handlers.
 */
using Common;
using static Common.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI.HardwareInterfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
	public class LoginPermissionChecker
	{
		readonly IDeviceInfo mInfo;
		/// <summary>
		/// Works like a stack: the last entry receives scans. An initial blocking request becomes
		/// the bottom entry.
		/// </summary>
		readonly List<LogInScanRouteRequest> mRerouteRequestList = new List<LogInScanRouteRequest>();
		readonly object mLockObject = new object();

		public LoginPermissionChecker(IDeviceInfo info, LogInScanRouteRequest initialBlockingRequest = null)
		{
			mInfo = info;
			if (initialBlockingRequest != null)
				mRerouteRequestList.Add(initialBlockingRequest);

			mInfo.EventManager.GetEvent<ToolControlGUI.UserScanReceivedEvent>().Subscribe(OnLogInScanEvent, true);
			mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Subscribe(OnLogInScanRouteRequestEvent, true);
			mInfo.EventManager.GetEvent<ToolControlGUI.UserScanIgnoreEvent>().Subscribe(OnUserScanIgnoreEvent, true);
		}


		public void Dispose()
		{
			mInfo.EventManager.GetEvent<ToolControlGUI.UserScanReceivedEvent>().Unsubscribe(OnLogInScanEvent);
			mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Unsubscribe(OnLogInScanRouteRequestEvent);
			mInfo.EventManager.GetEvent<ToolControlGUI.UserScanIgnoreEvent>().Unsubscribe(OnUserScanIgnoreEvent);
		}

		private void OnUserScanIgnoreEvent(bool ignoreScans)
		{
			// The fixed id means true adds a single request whose callback does nothing, and false
			// removes it. Repeated true calls do not stack.
			OnLogInScanRouteRequestEvent(new LogInScanRouteRequest(ignoreScans, "ignore scans", "manual ignore", _ => { }));
		}

		private void OnLogInScanRouteRequestEvent(LogInScanRouteRequest routingRequest)
		{
			lock (mLockObject)
			{
				// Removing first, by SubscriberId, means a subscriber is never listed twice.
				// Re-subscribing moves it to the end, and a release takes it out.
				mRerouteRequestList.Remove(routingRequest);
				if (routingRequest.IsSubscribing)
					mRerouteRequestList.Add(routingRequest);
			}
		}

		private void OnLogInScanEvent(ToolControlGUI.HardwareInterfaces.UserScanData request)
		{
			HandleLogInScanRequest(request);
		}

		private void HandleLogInScanRequest(ToolControlGUI.HardwareInterfaces.UserScanData request)
		{
			if (HandleAlternateScanRouting(request))
				return;

			// Scanning the badge of the employee who is already logged in does nothing: no sound
			// and no database event.
			if (BadgeMatchesEmployee(mInfo.CurrentEmployee, request.ScanValue))
			{
				Log.Write(@"Credentials match current employee, ignoring log in attempt");
				return;
			}

			using (var db = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				db.Open();
				var employee = new ToolControlDatabase.Update.EmployeeDb(db).GetByBadge(request.ScanValue);
				if (employee == null)
				{
					// An unknown badge is logged with a null employee id and plays the
					// access-denied sound.
					Log.Write($@"Badge {request.ScanValue} from {request.ScanSource} did not match any employee");
					mInfo.SaveEventLogToDatabase(ToolControlOperations.EventLog.Events.Device.AccessLogBuilder.UnlockedFailedUnauthorizedUser(mInfo.EventInfo, null, ScanSourceDisplay(request.ScanSource), request.ScanValue));
					mInfo.EventManager.GetEvent<ToolControlGUI.SoundRequestEvent>().Publish(new ToolControlGUI.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDenied));
					return;
				}

				var combinedPermissions = new ToolControlDatabase.Update.ProfileDb(db).GetEmployeeCombinedPermissions(employee.Id, mInfo.DeviceLocation.Id);

				var hasPermission = combinedPermissions[ToolControlSystem.Enums.PermissionFields.Device_LogIn];
				if (!hasPermission)
				{
					Log.Write($@"Employee {employee.Id} ({employee.DisplayName}) did not have permission to access the device");
					mInfo.SaveEventLogToDatabase(ToolControlOperations.EventLog.Events.Device.AccessLogBuilder.UnlockedFailedUnauthorizedUser(mInfo.EventInfo, employee.Id, ScanSourceDisplay(request.ScanSource), request.ScanValue));
					mInfo.EventManager.GetEvent<ToolControlGUI.SoundRequestEvent>().Publish(new ToolControlGUI.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDenied));
					return;
				}

				// A false Device_LDAPint8 permission refuses the scan with the tools-out sound
				// instead of the plain access-denied one.
				var isDifferentDevice = combinedPermissions[ToolControlSystem.Enums.PermissionFields.Device_LDAPint8];
				
				if (!isDifferentDevice)
				{
					Log.Write($@"Employee {employee.Id} ({employee.DisplayName}) denied access due to issued tools from another device");
					mInfo.SaveEventLogToDatabase(ToolControlOperations.EventLog.Events.Device.AccessLogBuilder.UnlockedFailedUnauthorizedUser(mInfo.EventInfo, employee.Id, ScanSourceDisplay(request.ScanSource), request.ScanValue));
					mInfo.EventManager.GetEvent<ToolControlGUI.SoundRequestEvent>().Publish(new ToolControlGUI.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDeniedToolsOut));
					return;
				}

				Log.Write($@"Starting login for employee {employee.Id} ({employee.DisplayName})");
				// Reached only after all three checks pass. The database connection is still open
				// while subscribers handle the event.
				mInfo.EventManager.GetEvent<LogInStartEvent>().Publish(employee);
			}
		}

		private bool HandleAlternateScanRouting(ToolControlGUI.HardwareInterfaces.UserScanData request)
		{
			LogInScanRouteRequest routeRequest;
			// Only the read of the list is locked. The callback runs after the lock is released. A
			// request with a null callback still consumes the scan.
			lock (mLockObject)
				routeRequest = mRerouteRequestList.LastOrDefault();

			if (routeRequest != null)
			{
				routeRequest.Callback?.Invoke(request);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The scanners as the event log shows them: bar code readers, typed entries, else badge readers.
		/// </summary>
		private static ToolControlSystem.Enums.UserScanSourceDisplay ScanSourceDisplay(UserScanSources source) =>
			source == UserScanSources.Zebra || source == UserScanSources.OneScan || source == UserScanSources.BarCode ? ToolControlSystem.Enums.UserScanSourceDisplay.BarcodeScanner
			: source == UserScanSources.Keyboard || source == UserScanSources.ValidatedDialog || source == UserScanSources.KeyPad ? ToolControlSystem.Enums.UserScanSourceDisplay.Keyboard
			: ToolControlSystem.Enums.UserScanSourceDisplay.BadgeScanner;

		/// <summary>
		/// Matches the permanent badge or the temporary badge, ignoring case, so "ab12" matches
		/// "AB12".
		/// </summary>
		public static bool BadgeMatchesEmployee(WcfEmployee employee, string badge)
		{
			if (string.Equals(employee.Badge, badge, StringComparison.OrdinalIgnoreCase))
				return true;

			if (employee.TemporaryBadge != null && string.Equals(employee.TemporaryBadge.Badge, badge, StringComparison.OrdinalIgnoreCase))
				return true;

			return false;
		}


	}
}
