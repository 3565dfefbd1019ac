/*
 * Brings up the lock board. Start opens a new hardware connection and runs the bootloader on it. A
 * successful boot is followed by sending the configured lock delay times through a LockBoardHW
 * built on the same connection. The result of that command, or any earlier failure, goes through
 * FinishProcess, which disposes the bootloader, wires the board's providers into the HAL on
 * success and calls the callback at most once per Start.
 */
using System;
using Common;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockBoard
{
public class Initializer : IHardwareInitializer
{
	public Initializer(IHalLockBoard hal, FirmwareVersions versionInfo, WcfDeviceParameters deviceParameters)
	{
		mHal = hal;
		mFirmwareVersions = versionInfo;
		mDeviceParameters = deviceParameters;
	}

	public event Action<string> StatusUpdated;

	/// <summary>
	/// Reports UndefinedError if no result has been sent yet; once a result has gone out, the call
	/// only drops the interface reference.
	/// </summary>
	public void Dispose()
	{
		FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.LockBoard));
		mHardwareInterface = null;
	}

	public void Start(Action<ConditionInfo> callback)
	{
		// Reset the result-sent flag so this instance can be restarted.
		mResultsSent = false;
		mCallback = callback;
		try
		{
			mHardwareInterface = new HardwareInterface();
			mBootloader = new LockBoardBootloader(mHardwareInterface, mFirmwareVersions);
			mBootloader.StatusUpdated += OnBootloaderStatusUpdated;
			// The bootloader starts before StartConnecting, so it is already in its status-query
			// state when a connection arrives.
			mBootloader.Start(OnBootloaderResult);
			mHardwareInterface.StartConnecting();
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			FinishProcess(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.LockBoard));
		}
	}

	private LockBoardHW mInitializedInterface;
	private Action<ConditionInfo> mCallback;
	private HardwareInterface mHardwareInterface;
	private IHalLockBoard mHal;
	private FirmwareVersions mFirmwareVersions;
	private WcfDeviceParameters mDeviceParameters;
	private LockBoardBootloader mBootloader;
	private readonly object mResultsLock = new object();
	private bool mResultsSent;

	private void OnBootloaderStatusUpdated(string status)
	{
		var statusUpdated = StatusUpdated;
		statusUpdated?.Invoke(ToolControlSystem.LocalizedText.GUIStrings.LockBoard + ": " + status);
	}

	private void FinishProcess(ConditionInfo result)
	{
		lock (mResultsLock)
		{
			// Guard against double-invoking the callback
			if (mResultsSent)
				return;
			mResultsSent = true;

			if (mBootloader != null)
			{
				mBootloader.StatusUpdated -= OnBootloaderStatusUpdated;
				mBootloader.Dispose();
				mBootloader = null;
			}
			// Success only reaches here from OnLockSetupResult, after mInitializedInterface is
			// set, so the HAL wiring always has an interface.
			if (result.Condition == ConditionCodes.Success)
			{
				mHal.CameraPowerControllerInterface = mInitializedInterface;
				mHal.SetSystemModeInterface = mInitializedInterface;
				mHal.DrawerStateChangeProvider = mInitializedInterface.DrawerStateChangeEventProvider;
				mHal.LockStatusInterface = mInitializedInterface.LockStatusProvider;
			}
			mCallback?.Invoke(result);
		}
	}

	private void OnBootloaderResult(ConditionInfo result)
	{
		Log.Write(result);
		if (result.Condition == ConditionCodes.Success)
		{
			mInitializedInterface = new LockBoardHW(mHardwareInterface);
			//Send the Lock delay times as per the configuration file after new image download and flash.
			mInitializedInterface.SendCommandToDevice(new SetLockDelayCommand(mDeviceParameters.UnlockDelayCount, mDeviceParameters.LockDelayCount, OnLockSetupResult));
		}
		else
		{
			FinishProcess(result);
		}
	}

	/// <summary>
	/// Any command result other than Success, including Timeout, becomes UndefinedError.
	/// </summary>
	private void OnLockSetupResult(CommandResults result)
	{
		ConditionCodes conditionCode = ConditionCodes.Success;
		if (result != CommandResults.Success)
		{
			conditionCode = ConditionCodes.UndefinedError;
		}
		FinishProcess(new ConditionInfo(conditionCode, ConditionLocations.LockBoard, null));
	}
}
}
