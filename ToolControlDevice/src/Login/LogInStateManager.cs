/*
 * Runs a login as a chain of steps: the permission check, an optional banner, work-location
 * selection and hardware unlock. A step may finish at once or later from a dialog or hardware
 * callback. Each step calls AdvanceLogInProcess with a result code. Success runs the next step in
 * mLogInProcessList. Any other code, or running past the last step, stores the result in the
 * shared LogInCompleteData and calls the caller's callback. A scan-routing subscribe is published
 * at the start and the matching release at the end. Starting a run overwrites the shared index,
 * data and callback.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlDatabase.Update;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
	public class LogInStateManager
	{
		readonly IDeviceInfo mInfo;
		readonly IMainHwInterface mHw;
		private Action<LogInCompleteData> mCallback;
		readonly List<Action> mLogInProcessList;

		int mLogInProcessListIndex;
		private LogInCompleteData mLogInData;

		/// <summary>
		/// True when the hardware cannot do a login. HwLogIn then asks the user whether to log in
		/// anyway instead of calling the hardware.
		/// </summary>
		bool mHwHasError;

		public LogInStateManager(IDeviceInfo info, IMainHwInterface hw)
		{
			mInfo = info;
			mHw = hw;
			mHwHasError = !hw.SupportsLogin;
			mLogInProcessListIndex = 0;
			// List order is step order. IndexOf(HwLogIn) finds the last step because delegates
			// with the same target and method compare equal.
			mLogInProcessList = new List<Action>
			{
				BiometricCheck,
				BannerCheck,
				WorkLocationCheck,
				HwLogIn
			};
		}

		public void StartLogIn(WcfEmployee pendingEmployee, Action<LogInCompleteData> callback)
		{
			StartLogIn(new LogInCompleteData() { Employee = pendingEmployee }, 0, callback);
		}
		/// <summary>
		/// Resumes with data that is already filled in and runs only the hardware unlock step.
		/// </summary>
		public void StartLogIn(LogInCompleteData loginData, Action<LogInCompleteData> callback)
		{
			StartLogIn(loginData, mLogInProcessList.IndexOf(HwLogIn), callback);
		}
		private void StartLogIn(LogInCompleteData loginStartData, int processStartIndex, Action<LogInCompleteData> callback)
		{
			// This request has a null callback, and the newest routing request takes every scan,
			// so scans are swallowed while the login runs.
			mInfo.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, nameof(LogInStateManager), nameof(LogInStateManager), null));

			mInfo.SetSelectedLanguage(loginStartData.Employee.Language);
			mLogInProcessListIndex = processStartIndex;
			mCallback = callback;
			mLogInData = loginStartData;
			AdvanceLogInProcess(ConditionCodes.Success);
		}

		private void AdvanceLogInProcess(ConditionCodes currentResult)
		{
			if (currentResult == ConditionCodes.Success && mLogInProcessListIndex < mLogInProcessList.Count)
			{
				// The index advances before the step runs. When the step calls back into this
				// method, the next step is picked up, even if that happens synchronously.
				mLogInProcessList[mLogInProcessListIndex++]();
				return;
			}

			// If a non zero result is returned, assume a cancellation. 
			if (currentResult != ConditionCodes.Success && currentResult != ConditionCodes.UserAlreadyLoggedIn)
				mInfo.SetSelectedLanguage();
			// Otherwise an error has occurred and we need to relay that back to the caller

			mLogInData.Result = currentResult;
			// Resets to the first step and releases scan routing before the callback runs.
			mLogInProcessListIndex = 0;

			mInfo.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, nameof(LogInStateManager), nameof(LogInStateManager), null));

			mCallback?.Invoke(mLogInData);
		}


		private void BiometricCheck()
		{
			var biometricUnavailable = false;
			using (var db = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				db.Open();
				// A false Device_LDAPint9 permission for this employee at this location plays an
				// error sound and fails the login.
				var personnelRequired = new ProfileDb(db).GetEmployeeCombinedPermissions(mLogInData.Employee.Id, mInfo.DeviceLocation.Id)[PermissionFields.Device_LDAPint9];
				biometricUnavailable = !personnelRequired;
			}
			if (biometricUnavailable)
			{
				mInfo.EventManager.GetEvent<ToolControlGUI.SoundRequestEvent>().Publish(new SoundInfo(ToolControlSystem.Enums.SoundFiles.Error, "Biometrics is not implemented"));
				AdvanceLogInProcess(ConditionCodes.CompleteFail);
				return;
			}

			AdvanceLogInProcess(ConditionCodes.Success);
		}

		private void OnBiometricResponse()
		{

		}

		private void BannerCheck()
		{
			string bannerMessage = null;
			using (var db = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				db.Open();
				var parameters = new ToolControlDatabase.Update.ServiceParametersDb(db).GetServiceParameters();
				bannerMessage = parameters?.DeviceBanner;
			}

			// An empty banner string is still shown. Only null skips the dialog.
			if (bannerMessage != null)
			{
				Common.Log.Write("Presenting banner to user");
				mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(bannerMessage, mInfo, OnBannerResponse));
			}
			else
				AdvanceLogInProcess(ConditionCodes.Success);
		}

		private void OnBannerResponse(bool response)
		{
			if (response)
			{
				Common.Log.Write("Banner acknowledged");
				AdvanceLogInProcess(ConditionCodes.Success);
			}
			else
			{
				Common.Log.Write("Banner NOT acknowledged, cancelling login");
				AdvanceLogInProcess(ConditionCodes.CompleteFail);
			}
		}


		private void WorkLocationCheck()
		{
			// The manager is not kept. Its completion callback drives the next step, and a null
			// employee there means the selection was cancelled.
			new WorkLocationSelectManager(mInfo, mInfo.DeviceLocation.Id, mLogInData.Employee, mInfo.EventInfo.DeviceParentLocationId, OnWorkLocationSelectResponse, true);
		}



		private void OnWorkLocationSelectResponse(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
		{
			if (employee != null)
			{
				mLogInData.WorkLocation = workLocation;
				mLogInData.LocationGeneric = locationGeneric;
				mLogInData.WorkOrder = workOrder;
				mLogInData.WorkLocationParentId = workLocationParentId;
				AdvanceLogInProcess(ConditionCodes.Success);
			}
			else
			{
				AdvanceLogInProcess(ConditionCodes.CompleteFail);
			}
		}

		private void HwLogIn()
		{
			if (mHwHasError)
			{
				mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM("*A Hardware error prevents the system from unlocking.\n  Log in anyways?", mInfo, (bool x) => OnLogInWithHwFailureResponse(x)));
			}
			else
				mHw.LogIn(OnHwLogInResponse);
		}

		private void OnHwLogInResponse(ConditionCodes result)
		{
			AdvanceLogInProcess(result);
		}

		private void OnLogInWithHwFailureResponse(bool response)
		{
			Log.Write($"User response: {response}");
			if (response)
			{
				// The login completes with HardwareBypassed set, so the caller can tell the unlock
				// was skipped.
				mLogInData.HardwareBypassed = true;
				AdvanceLogInProcess(ConditionCodes.Success);
			}
			else
			{
				AdvanceLogInProcess(ConditionCodes.CompleteFail);
			}
		}
	}
}
