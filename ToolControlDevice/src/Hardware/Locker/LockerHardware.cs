using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.Hardware.Locker.UserControls;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;
using ToolControlDevice.Login;
using ToolControlDevice.OverlayControls;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlSystem.Wcf;
using CompositeGuiEvents = Microsoft.Practices.Composite.Presentation.Events;


namespace ToolControlDevice.Hardware.Locker
{
    public class LockerHardware : IMainHwInterface
    {
        private readonly object mLockObject = new object();

        // hardware control
        private System.Action<ConditionInfo> mInitCallback;
        private System.Action<ConditionCodes> mLogInCallback;
        private DeviceOperatingModes mCurrentOperatingMode = DeviceOperatingModes.Normal;

        // Process vars
        private const int UNLOCK_WAIT_FOR_STATE_MSEC = 10 * 1000;
        private const int UNLOCK_WAIT_AFTER_ENERGIZE_STOP_MSEC = 1 * 1000;
        private const int LOCK_WAIT_AFTER_CLOSE_MSEC = 1 * 1000;
        private bool mUnlockInProcess;
        private bool mReadyForRFIDScan;
        private bool mLockEnergizeDetected;
        private bool mUnlockDetected;
        
        private bool mLogOutProcessStarted;

        private System.Timers.Timer mDoorOpenTimer = new System.Timers.Timer { AutoReset = false };
        private System.Timers.Timer mDoorCloseTimer = new System.Timers.Timer { AutoReset = false };
        private DoorStatusData mLastDoorStatus;
        private readonly bool mSimulatedHardware;
        private LockerHalSimulatorWindow mHwSimulatorWindow;

        public System.Action TroubleshootingMenuProvider
        {
            get { return () => { new LockerTroubleshootingMenuVM(Info, HardwareLayer); }; }
        }

        public System.Action SystemChangesMenuProvider
        {
            get { return () => { new LockerSystemChangesMenuVM(Info, HardwareLayer); }; }
        }

        public bool IsSimulator
        {
            get {return mSimulatedHardware;}
        }

        public LockerHardware(IDeviceInfo info, WcfDeviceParameters deviceParameters, bool simulateHardware = false)
        {
            mSimulatedHardware = simulateHardware;
            Info = info;
            DeviceParameters = deviceParameters;

            // The timers set in the field initializers are replaced here so that the Elapsed
            // handlers are attached. DisposeHardwareLayer sets both timers to null, and
            // InitializeHardwareLayer creates them again.
            mDoorCloseTimer = new System.Timers.Timer(1000) { AutoReset = false };
            mDoorCloseTimer.Elapsed += OnDoorCloseTimerElapsed;

            mDoorOpenTimer = new System.Timers.Timer(1000) { AutoReset = false };
            mDoorOpenTimer.Elapsed += OnDoorOpenTimerElapsed;

            // The second argument, true, keeps a strong reference to the handler, so the
            // subscription lasts as long as the event aggregator.
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent, true);
        }

        private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            Log.Write(string.Format("Changing DeviceOperatingModes to {0}", newMode));

            // The blocking request is sent only on the change away from Normal or back to Normal.
            // A move between two special modes leaves the existing block in place, and a repeat of
            // the same mode does nothing.
            if (mCurrentOperatingMode != newMode)
            {
                if (mCurrentOperatingMode == DeviceOperatingModes.Normal)
                {
                    // kicking off maintenance mode.   Not taking new logins.
                    Info.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "special mode block", "LockerHardware", null));
                }
                else if (newMode == DeviceOperatingModes.Normal)
                {
                    // kicking off normal mode.  Allowing new logins.
                    Info.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "special mode block", "LockerHardware", null));
                }

                mCurrentOperatingMode = newMode;
            }
        }

        private void OnHardwareBatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            Info.EventManager.GetEvent<BatteryStatusUpdatedEvent>().Publish(newStatus);
        }

        private void OnHardwareLayerDisposedPriorToInit(CommandResults result)
        {
            InitializeHardwareLayer();
        }

        private void InitializeHardwareLayer()
        {
            if (mDoorCloseTimer == null)
            {
                mDoorCloseTimer = new System.Timers.Timer(1000) { AutoReset = false };
                mDoorCloseTimer.Elapsed += OnDoorCloseTimerElapsed;
            }

            if (mDoorOpenTimer == null)
            {
                mDoorOpenTimer = new System.Timers.Timer(1000) { AutoReset = false };
                mDoorOpenTimer.Elapsed += OnDoorOpenTimerElapsed;
            }

            // determine whether we are simulating hardware
            if (mSimulatedHardware)
            {
                HardwareLayer = new LockerHALMock();
                mHwSimulatorWindow = new LockerHalSimulatorWindow((LockerHALMock)HardwareLayer, Info);
                mHwSimulatorWindow.Show();
            }
            else
            {
                HardwareLayer = new HwAbstractionLayer();
            }

            // get the hardware implementation and have it start initializing itself
            IHardwareInitializer activeComponentInitializer = HardwareLayer.GetInitializer(DeviceParameters);

            // display progress window while waiting for hardware initialization process to complete
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new HardwareInitializerOverlayVM(
                activeComponentInitializer,
                OnInitializeComplete,
                GUIStrings.Initializing));
        }

        /// <summary>
        /// Handlers are attached only after initialization finishes. The same handlers are removed
        /// in DisposeHardwareLayer, so a re-initialize does not attach them twice.
        /// </summary>
        private void OnInitializeComplete(ConditionInfo result)
        {
            if (HardwareLayer.BatteryStatusInterface != null)
            {
                HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnHardwareBatteryStatusUpdated;
            }

            if (HardwareLayer.DoorStatusInterface != null)
            {
                HardwareLayer.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdatedEvent;
            }

            // login is only allowed if the door share port is available.  if it does not come up, set a flag indicating that the device is not capable/allowed to 
            // support login events
            RefreshSupportsLogin();

            mInitCallback?.Invoke(result);
        }

        /// <summary>
        /// Login needs door status, the tag reader and power control together. Without any one of
        /// them, the unlock, scan and relay sequence could not finish.
        /// </summary>
        private void RefreshSupportsLogin()
        {
            if ((HardwareLayer.DoorStatusInterface == null)
                ||
                (HardwareLayer.TagReaderInterface == null)
                ||
                (HardwareLayer.SystemPowerControllerInterface == null))
            {
                SupportsLogin = false;
            }
            else
            {
                SupportsLogin = true;
            }
        }

        private void OnDoorStatusUpdatedEvent(DoorStatusData newStatus)
        {
            lock (mLockObject)
            {
                // In Diagnostics mode door changes are dropped without updating mLastDoorStatus.
                // The first status after leaving that mode is therefore compared with whatever was
                // stored before Diagnostics began.
                if (mCurrentOperatingMode == DeviceOperatingModes.Diagnostics)
                {
                    // management interface is active.  we don't want any of this kicking off now that this computer is locked into system management mode.
                    return;
                }

                // The first status after subscribing has nothing to compare against, so it is only
                // stored as the baseline. Later statuses act only when IsClosed, IsLocked or
                // UnlockingInProcess changes, so repeated identical reports from the hardware are
                // ignored.
                if (mLastDoorStatus != null)
                {
                    if ((mLastDoorStatus.IsClosed == newStatus.IsClosed)
                        && (mLastDoorStatus.IsLocked == newStatus.IsLocked)
                        && (mLastDoorStatus.UnlockingInProcess == newStatus.UnlockingInProcess))
                    {
                        // nothing changed from the last known status
                        return;
                    }

                    // if there was a change from the last known status
                    // find out what changed
                    if (mLastDoorStatus.IsClosed != newStatus.IsClosed)
                    {
                        if (newStatus.IsClosed)
                        {
                            Log.Write("Door closed");

                            if (Info.IsEmployeeLoggedIn)
                            {
                                if (!mLogOutProcessStarted)
                                {
                                    // The lock was still energized when the door closed, so the
                                    // lock cannot have re-engaged yet. The worker only hears a
                                    // beep, and the logout check below waits for a later status
                                    // where the lock shows locked.
                                    if (newStatus.UnlockingInProcess)
                                    {
                                        Log.Write(Log.Type.Important, "Door opened and closed while lock was still energized");
                                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DoorClosedUnlocking));
                                    }
                                    else if (!newStatus.IsLocked)
                                    {
                                        // start timer to check for door close while locked potential error
                                        mDoorCloseTimer.Start();
                                    }
                                }
                            }
                            else
                            {
                                // don't care if we had previous errors
                                // on login, suppress all door status interpretation
                                // because of "unlocking in process" energized state
                            }
                        }
                        else
                        {
                            Log.Write("Door opened");
                            mDoorOpenTimer.Stop();

                            // This branch only applies while a login is pending: opening the door
                            // is the proof that the unlock worked, so the login callback gets
                            // Success before the door-open timer can report a failure. The flag is
                            // then set so the next locked and closed status will start the tag
                            // scan.
                            if (mUnlockInProcess && (!Info.IsEmployeeLoggedIn))
                            {
                                // report success of returning from login 
                                CompleteDoorUnlockRequest(ConditionCodes.Success);
                                mUnlockInProcess = false;
                                mReadyForRFIDScan = true;

                                // skipping possibility that door was closed quickly for this round
                                // does not apply for login
                            }
                            else if (Info.IsEmployeeLoggedIn)
                            {
                                // While the logout scan is running, more door movement must not
                                // reset the flags, or a second scan could start before the first
                                // one is finished.
                                if (!mLogOutProcessStarted)
                                {
                                    // the unlock process is now done
                                    // this will happen when logging out and the door is
                                    // voluntarily opened before the lock unlock process time expires
                                    mUnlockInProcess = false;
                                    mReadyForRFIDScan = true;
                                }
                            }
                            else
                            {
                                // not applicable.  can't log in from closed door state
                            }
                        }
                    }

                    if (mLastDoorStatus.IsLocked != newStatus.IsLocked)
                    {
                        if (newStatus.IsLocked)
                        {
                            Log.Write("Lock was locked");
                            if (mDoorCloseTimer.Enabled)
                            {
                                mDoorCloseTimer.Stop();
                            }
                        }
                        else
                        {
                            Log.Write("Lock was unlocked");
                            mUnlockDetected = true;
                        }
                    }

                    if (mLastDoorStatus.UnlockingInProcess != newStatus.UnlockingInProcess)
                    {
                        if (newStatus.UnlockingInProcess)
                        {
                            Log.Write("UnlockInProcess started");
                            mLockEnergizeDetected = true;
                        }
                        else
                        {
                            Log.Write("UnlockInProcess stopped");

                            // The timer is only running here if an unlock is being watched. It is
                            // restarted at 1000 ms so the outcome is judged about one second after
                            // the energize pulse ends, not at the end of the full 10 s window.
                            if (mDoorOpenTimer.Enabled)
                            {
                                mDoorOpenTimer.Stop();

                                // send a command back to check the status again immediately after stopping a
                                // stuck locker, otherwise the unlock in process will be "stuck" in the true state
                                mDoorOpenTimer.Interval = 1000;
                                mDoorOpenTimer.Start();
                            }
                        }
                    }

                    // Reaching locked and closed with no unlock pending is what ends a logged-in
                    // session: the first such status after the door was opened starts the scan
                    // exactly once. mLogOutProcessStarted blocks a repeat until the power relay is
                    // closed again, and mReadyForRFIDScan must be set by a door-open event first,
                    // so a locked status that arrives without the door ever opening never triggers
                    // a scan.
                    if ((newStatus.IsLocked && newStatus.IsClosed) && (!mUnlockInProcess))
                    {
                        if (Info.IsEmployeeLoggedIn)
                        {
                            if (!mLogOutProcessStarted && mReadyForRFIDScan)
                            {
                                // log an "ok to log out" event
                                mLogOutProcessStarted = true;
                                mReadyForRFIDScan = false;
                                StartTagReadProcess();
                            }
                        }
                        else
                        {
                            // State changed from door opening on this event?
                            // should turn on tag reader and start tag read process
                            if (!mLastDoorStatus.IsLocked && newStatus.IsLocked)
                            {
                                // Normal application of this routine
                            }
                        }
                    }
                }

                mLastDoorStatus = newStatus;
            }
        }

        /// <summary>
        /// The callback is taken and cleared so one unlock request is answered at most once,
        /// whether the answer comes from the door-open event, the timer or a failed command. The
        /// callback runs outside the lock, so code it calls can take the lock again without
        /// blocking.
        /// </summary>
        private void CompleteDoorUnlockRequest(ConditionCodes result)
        {
            lock (mLockObject)
            {
                mUnlockInProcess = false;
                mDoorOpenTimer.Stop();
            }

            mLogInCallback?.Invoke(result);
            mLogInCallback = null;
        }

        private void OnDoorUnlockCommandResponse(CommandResults result)
        {
            if (result != CommandResults.Success)
            {
                CompleteDoorUnlockRequest(ConditionCodes.HardwareCommandFailed);
            }
        }

        /// <summary>
        /// This is the deadline for an unlock request. Because mUnlockInProcess is cleared at the
        /// end, a door-open event that arrives late is no longer treated as a login success. When
        /// the door is still locked, the failure code shows how far the sequence got: no energize
        /// seen, energize seen but no unlock, or unlocked but the door was never opened.
        /// </summary>
        private void OnDoorOpenTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (mLockObject)
            {
                // No door status has been received since the door status interface was subscribed,
                // so nothing can be judged about the door.
                if (mLastDoorStatus != null)
                {
                    if (!mLastDoorStatus.IsLocked)
                    {
                        // When the door is unlocked but a worker is already logged in, no callback
                        // is sent. That happens when the timer was restarted after an energize
                        // stop during a re-login, and any pending callback stays in place.
                        if (!Info.IsEmployeeLoggedIn)
                        {
                            Log.Write("Locker door unlocked.  Reporting success.");
                            CompleteDoorUnlockRequest(ConditionCodes.Success);
                        }
                    }
                    else
                    {
                        if (!mLockEnergizeDetected)
                        {
                            CompleteDoorUnlockRequest(ConditionCodes.LockerFailedToEnergize);
                        }
                        else if (!mUnlockDetected)
                        {
                            CompleteDoorUnlockRequest(ConditionCodes.LockerDidNotUnlock);
                        }
                        else
                        {
                            CompleteDoorUnlockRequest(ConditionCodes.LockerDoorNotOpened);
                        }
                    }
                }
                else
                {
                    CompleteDoorUnlockRequest(ConditionCodes.HardwareCommandFailed);
                }
    
                mUnlockInProcess = false;
            }
        }

        private void OnDoorCloseTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (mLockObject)
            {
                // The timer only runs while the door is closed but not locked, and it is stopped
                // as soon as the lock engages.
                if ((mLastDoorStatus.IsClosed == true) && (mLastDoorStatus.IsLocked == false))
                {
                }
            }
        }

        private void StartTagReadProcess()
        {
            // turn off power
            HardwareLayer.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(false, OnOpenPowerRelayResponse));
        }

        private void OnOpenPowerRelayResponse(CommandResults result)
        {
            // don't care if the power relay response failed, can keep going
            if (result != CommandResults.Success)
            {
                Log.Write(Log.Type.Error, "Failed to open power relay, continuing on");
            }

            ScanTagsAndAnalyzeWrapErrors();
        }

        /// <summary>
        /// Only errors from the reader are caught here. They start a repair, and the tags already
        /// collected are handed over so a rescan after the repair adds to them instead of losing
        /// them.
        /// </summary>
        private void ScanTagsAndAnalyzeWrapErrors(RfidReadSet cumulativeTagsRead = null)
        {
            try
            {
                ScanTagsAndAnalyze(cumulativeTagsRead);
            }
            catch (ThingMagic.ReaderException devEx)
            {
                Log.Write(devEx);

                // start the repair handler that will deal with trying to fix errors
                new TagInterfaceRepair(Info, HardwareLayer, x => OnTagInterfaceRepairResult(x, cumulativeTagsRead));
            }
        }
        
        /// <summary>
        /// Login support is refreshed because the repair may have replaced or removed the tag
        /// reader interface. If the repair fails, the no-changes path is taken with Accept, so the
        /// relay is closed again and logout goes ahead with an empty update list.
        /// </summary>
        private void OnTagInterfaceRepairResult(bool repairSucceeded, RfidReadSet previousTagsRead)
        {
            RefreshSupportsLogin();

            if (repairSucceeded)
            {
                // rescan the tags now that the tag reader should be back online
                // retain the previous set of tags found
                ScanTagsAndAnalyzeWrapErrors(previousTagsRead);
            }
            else
            {
                // display the summary screen in no-match mode
                OnUserOkResponse(new List<WcfToolChangeUpdate>(), null, LockerSummaryScreenResponses.Accept);
            }
        }

        private void ScanTagsAndAnalyze(RfidReadSet cumulativeTagsRead = null)
        {
            if (HardwareLayer.TagReaderInterface == null)
            {
                throw new ThingMagic.ReaderException("tag reader interface not available");
            }

            // read tags with progress indicator window
            int msec = HardwareLayer.TagReaderInterface.CurrentSettings.DefaultScanTimeMsecs;
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new ProgressBarOverlayVM(GUIStrings.Scanning, null, Info, msec, false));
            RfidReadSet tagsRead = HardwareLayer.TagReaderInterface.ReadTags(msec);
            Log.Write(tagsRead.LogInfoCombineTags());

            // if the cumulative tag set is not null, then the caller wants the tags found prior to be included in this comparison 
            if (cumulativeTagsRead != null)
            {
                Log.Write("Including cumulative tags read from previous scan");
                // Tags from earlier scans in this session are appended, not merged, so the same
                // tag can appear more than once in ReadTagInfoList. Adding all rescans to one set
                // means a tool that was seen in any of the scans counts as present.
                tagsRead.ReadTagInfoList.AddRange(cumulativeTagsRead.ReadTagInfoList);
            }

            // collect previous tag information from the database
            // tags that are assigned but are not in the TagsOnHand list are already checked out
            // tags that are assigned and are in the TagsOnHand list are already checked in
            List<ToolTagStateData> previousToolTagState;

            using (var dbConn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConn.Open();
                var toolDb = new ToolsDb(dbConn, false);
                previousToolTagState = toolDb.GetToolTagStateData();
            }

            // determine the expected changes based on the state of the tool cabinet and tags read
            ToolProcessor.ToolProcessorResults toolChanges = ToolProcessor.ProcessTools(tagsRead, previousToolTagState);

            // log processed results
            Log.Write(toolChanges.LogInfo());

            // convert tool changes to tool change updates to DAL is only aware of the updates and not the tool changes returned by hardware
            List<WcfToolChangeUpdate> updateList = toolChanges.GetUpdateList(Info.EventInfo, Info.DbConnectionString);
                        
            ShowSummaryScreenForUserOk(updateList, tagsRead);
        }

        private void ShowSummaryScreenForUserOk(List<WcfToolChangeUpdate> updateList, RfidReadSet cumulativeTagsRead)
        {
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new LockerSummaryDisplayVM(
                Info, updateList, 
                x => OnUserOkResponse(updateList, cumulativeTagsRead, x)));
        }

        private void OnUserOkResponse(List<WcfToolChangeUpdate> updateList, RfidReadSet cumulativeTagsRead, LockerSummaryScreenResponses response)
        {
            // A timeout on the summary screen counts as approval, so changes are recorded when
            // nobody answers. Only an explicit reject leaves them out.
            bool approved = (response == LockerSummaryScreenResponses.Timeout) || (response == LockerSummaryScreenResponses.Accept);

            if (response == LockerSummaryScreenResponses.Rescan)
            {
                // going back out again for more tag read events.  keep any earlier cumulative tag reads found this session
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerRfidScanning, Info, () => ScanTagsAndAnalyzeWrapErrors(cumulativeTagsRead));
                return;
            }

            if (approved)
            {
                // login process is complete
                // finish the tool updates and trigger them to be relayed up to the server / wherever they need to go
                FinalizeLockerScanResults(updateList);
            }
            else
            {
                // for these changes are to be ignored.  don't do anything
                // at this point we don't know whether the cached tool updates should be suspended or not.   doesn't matter.   The user chose not to checkout or check
                // in these tools, so our continued attempts to upload them should not continue.   if there were a prior pending resume for any of these tools, we could 
                // be inadvertently deprecating that here.   The cost of that behavior is cheap.
            }

            // tools were processed.  give control back to RFID reader hardware for next tag read event.
            HardwareLayer.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(true, x => OnClosePowerRelayResponse(x, approved, updateList)));
        }

        /// <summary>
        /// Changes are written to the local store under the current employee. The completion event
        /// afterwards lets listeners update their own tracking of the tools.
        /// </summary>
        private void FinalizeLockerScanResults(List<WcfToolChangeUpdate> updateList)
        {
            Info.EventManager.GetEvent<OverlayRequestEvent>()
                .Publish(SessionSummaryFactory.CreateToolIssueSessionSummaryVM(updateList, Info));

            ToolChangeLocalUpdater handler = new ToolChangeLocalUpdater(updateList, Info.EventInfo, Info.UserDefinedFieldCache);
            handler.Execute(Info.CurrentEmployee.Id, Info.EventManager, Info.DbConnectionString, true);

            // for servers with locker emulation portion of device needs to update ondevice tracking of tools
            Info.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Publish(null);
        }

        /// <summary>
        /// The logOut parameter holds the approval result. Approval ends the session, while a
        /// reject logs the worker back in and unlocks the door again so the session carries on.
        /// </summary>
        private void OnClosePowerRelayResponse(CommandResults result, bool logOut, List<WcfToolChangeUpdate> updateList)
        {
            // don't care if the power relay response failed, can keep going
            if (result != CommandResults.Success)
            {
                Log.Write(Log.Type.Error, "Failed to close power relay, continuing on");
            }

            mLogOutProcessStarted = false;

            if (logOut)
            {
                Info.EventManager.GetEvent<RfidHardwareReadyForLogout>().Publish(new object());
            }
            else
            {
                // re-login (without performing recovery operation).   Device will otherwise log the user out
                LogIn(x => OnLoginResultAfterUserSessionContinue(x, updateList));
            }
        }

        /// <summary>
        /// Only a failure is handled here. On success the re-login flow continues the session. On
        /// failure the rejected updates are still finalized and the device moves on to logout.
        /// </summary>
        private void OnLoginResultAfterUserSessionContinue(ConditionCodes result, List<WcfToolChangeUpdate> updateList)
        {
            if (result != ConditionCodes.Success)
            {
                // pass these along, but inform the user that the login service might still be unavailable
                Log.Write(Log.Type.Important, string.Format("Request to re-login and continue session failed with result {0}.\nFinalizing suspended tool updates and logging user out.", result));

                // FinalizeLockerScanResults will push newly cached tool updates up to the server
                FinalizeLockerScanResults(updateList);
                Info.EventManager.GetEvent<RfidHardwareReadyForLogout>().Publish(new object());
            }
        }


        #region IMainHwInterface Members

        public bool SupportsLogout { get; } = false;

        public bool SupportsLogin { get; private set; } = false;

        public IDeviceInfo Info { get; private set; }

        public WcfDeviceParameters DeviceParameters { get; private set; }

        public ILockerHAL HardwareLayer { get; private set; }

        /// <summary>
        /// With no battery interface, the call answers at once with
        /// HardwareInterfaceNotImplemented. Otherwise the result comes back through the command's
        /// response.
        /// </summary>
        public void SetBatteryEjectMode(bool isEjectMode, System.Action<ConditionCodes> resultCallback)
        {
            if (HardwareLayer?.BatteryStatusInterface == null)
            {
                resultCallback?.Invoke(ConditionCodes.HardwareNotAvailable);
            }
            else
            {
                HardwareLayer.BatteryStatusInterface.SetBatteryEjectMode(isEjectMode, t => OnSetBatteryEjectModeResult(t, resultCallback));
            }
        }

        private void OnSetBatteryEjectModeResult(CommandResults result, System.Action<ConditionCodes> resultCallback)
        {
            if (result != CommandResults.Success)
            {
                resultCallback?.Invoke(ConditionCodes.HardwareCommandFailed);
            }
            else
            {
                resultCallback?.Invoke(ConditionCodes.Success);
            }
        }

        /// <summary>
        /// When the hardware layer is already running, it is torn down first. The new
        /// initialization then runs from the dispose callback, so the old and new layers never
        /// exist at the same time.
        /// </summary>
        public void Initialize(System.Action<ConditionInfo> resultCallback)
        {
            mInitCallback = resultCallback;

            // if the hardware layer is already up, shut it down first and then proceed
            // normal initialization will start over once the wind down process completes
            if (HardwareLayer != null)
            {
                // wind down, turning off power for this device.   the user has already confirmed that powering off is the right action for the follow on restart scenario
                DisposeHardwareLayer(true, false, OnHardwareLayerDisposedPriorToInit);
            }
            else
            {
                InitializeHardwareLayer();
            }
        }


        /// <summary>
        /// This starts an unlock and reports the outcome through resultCallback, either from the
        /// door events or from the timer after 10 s. The flags are reset first so that energize and
        /// unlock events left over from an earlier session cannot count toward this request.
        /// </summary>
        public void LogIn(System.Action<ConditionCodes> resultCallback)
        {
            lock (mLockObject)
            {
                mLogInCallback = resultCallback;
                if (HardwareLayer.DoorStatusInterface != null)
                {
                    mUnlockInProcess = true;
                    mLockEnergizeDetected = false;
                    mUnlockDetected = false;
                    mReadyForRFIDScan = false;

                    // allow up to a certain period of time for the locking to occur
                    // monitor for the energize started / energize stopped pair of events for a locker for this purpose
                    // otherwise the result would return back as an error condition because the locker unlock did not occur in time
                    mDoorOpenTimer.Stop();
                    mDoorOpenTimer.Interval = UNLOCK_WAIT_FOR_STATE_MSEC;
                    mDoorOpenTimer.Start();
                    // The unlock command's own response only reports failures. Success is decided
                    // by the door status events or by the timer.
                    HardwareLayer.DoorStatusInterface.UnlockDoor(OnDoorUnlockCommandResponse);
                }
                else
                {
                    mLogInCallback?.Invoke(ConditionCodes.HardwareNotAvailable);
                    mLogInCallback = null;
                }
            }
        }

        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, System.Action<CommandResults, object> resultCallback)
        {
        }

        public void SecureHardware(System.Action<ConditionCodes> resultCallback)
        {
            // nothing to do
        }

        public void Shutdown(bool removePower, System.Action<CommandResults> callback)
        {
            DisposeHardwareLayer(true, removePower, callback);
        }

        #endregion

        #region Dispose Methods
        /// <summary>
        /// Detaching the handlers and nulling the timers stops late door events or timer ticks from
        /// reaching a layer that has been disposed. When removePower is true, a missing battery
        /// shutdown delay becomes 0 through GetValueOrDefault.
        /// </summary>
        private void DisposeHardwareLayer(bool shutdown, bool removePower, System.Action<CommandResults> callback)
        {
            if (HardwareLayer.BatteryStatusInterface != null)
            {
                HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnHardwareBatteryStatusUpdated;
            }

            if (HardwareLayer.DoorStatusInterface != null)
            {
                HardwareLayer.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdatedEvent;
            }

            if (mDoorCloseTimer != null)
            {
                mDoorCloseTimer.Stop();
                mDoorCloseTimer.Elapsed -= OnDoorCloseTimerElapsed;
                mDoorCloseTimer = null;
            }

            if (mDoorOpenTimer != null)
            {
                mDoorOpenTimer.Stop();
                mDoorOpenTimer.Elapsed -= OnDoorOpenTimerElapsed;
                mDoorOpenTimer = null;
            }

            if (mHwSimulatorWindow != null)
            {
                mHwSimulatorWindow.Dispose();
                mHwSimulatorWindow = null;
            }

            // only request a shutdown of lower level hardware if the entire program is in the process of shutting down
            // don't do this when it is just turning the device off and back on again
            if (shutdown)
            {
                HardwareLayer.Shutdown(removePower ? DeviceParameters.ServiceParameters.DeviceBatteryControlShutdownDelaySeconds.GetValueOrDefault() : 0, callback);
            }
        } 
        #endregion
    }
}
