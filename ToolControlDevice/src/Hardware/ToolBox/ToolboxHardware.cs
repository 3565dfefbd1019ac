/*
 * Adapts a toolbox hardware abstraction layer to the device's main hardware interface. It picks a
 * simulated or real layer and runs that layer's initializer behind an overlay. Once initialization
 * completes, it wires battery, tool-detection, drawer-state and lock events into application
 * events. Operating-mode changes arrive through the event manager and are kept in
 * mCurrentOperatingMode; that field gates drawer-open notifications, tool-detection processing and
 * lock handling. Initialize must complete before LogIn, LogOut or SecureHardware, which
 * dereference HardwareLayer. Both re-initialization and Shutdown detach handlers and dispose
 * helpers through DisposeHardwareLayer.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.ToolBox;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlDevice.Login;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox;

public class ToolboxHardware : NotifyPropertyChangedBase, IMainHwInterface
{
    /// <summary>
    /// Stored by Initialize and invoked only at the end of OnInitializeComplete, so the caller's
    /// callback survives the asynchronous dispose and initializer round trip.
    /// </summary>
    private Action<ConditionInfo> mInitCallback;

    /// <summary>
    /// Fixed at construction; it decides whether InitializeHardwareLayer builds the mock layer plus
    /// a simulator window or the real HwAbstractionLayer.
    /// </summary>
    private readonly bool mSimulatedHardware;
    /// <summary>
    /// Set only in simulated mode; it receives the tool detection monitor after init and is
    /// disposed and cleared in DisposeHardwareLayer.
    /// </summary>
    private ToolboxHalSimulatorWindow mHwSimulatorWindow;

    /// <summary>
    /// Created in OnInitializeComplete only when the layer exposes a tool-detect provider and null
    /// otherwise, which is why LogOut and OnToolDetectionSummaryEvent check it for null.
    /// </summary>
    private ToolDetectionMonitor mToolDetector;

    /// <summary>
    /// Each invocation constructs a new troubleshooting menu view model from the device info and
    /// this instance; the view model is not kept here.
    /// </summary>
    public Action TroubleshootingMenuProvider => () =>
    {
        new ToolboxTroubleshootingMenuVM(Info, this);
    };

    public Action SystemChangesMenuProvider => () =>
    {
        new ToolboxSystemChangesMenuVM(Info, this);
    };

    public bool IsSimulator => mSimulatedHardware;

    public IDeviceInfo Info { get; private set; }

    public WcfDeviceParameters DeviceParameters { get; private set; }

    /// <summary>
    /// Recomputed by RefreshSupportsLogin at the end of every initialization.
    /// </summary>
    public bool SupportsLogin { get; private set; }

    public bool SupportsLogout => true;

    public IToolboxHAL HardwareLayer { get; private set; }

    // This is a way to avoid simplified settings removing and replacing the overlay that hide the lock interface during diagnostics
    private DeviceOperatingModes mCurrentOperatingMode = DeviceOperatingModes.Normal;

    /// <summary>
    /// Subscribes to operating-mode changes right away, but the hardware layer itself is not
    /// created until Initialize runs.
    /// </summary>
    public ToolboxHardware(
        IDeviceInfo info,
        WcfDeviceParameters deviceParameters,
        bool simulateHardware = false)
    {
        mSimulatedHardware = simulateHardware;
        Info = info;
        DeviceParameters = deviceParameters;

        Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent, true);
    }

    private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
    {
        Log.Write($"Changing DeviceOperatingModes to {newMode}");
        // Republishing the current mode returns early, so a block or unblock request goes out once
        // per transition.
        if (mCurrentOperatingMode == newMode)
        {
            return;
        }

        // Leaving Normal for any mode publishes a blocking login scan route request, and returning
        // to Normal publishes the matching unblock. A switch between two non-Normal modes, such as
        // Diagnostics to Audit, publishes nothing, so the block stays in place.
        if (mCurrentOperatingMode == DeviceOperatingModes.Normal)
        {
            Info.EventManager.GetEvent<LogInScanRouteRequestEvent>()
                .Publish(new LogInScanRouteRequest(true, "special mode block", nameof(ToolboxHardware), null));
        }
        else if (newMode == DeviceOperatingModes.Normal)
        {
            Info.EventManager.GetEvent<LogInScanRouteRequestEvent>()
                .Publish(new LogInScanRouteRequest(false, "special mode block", nameof(ToolboxHardware), null));
        }

        mCurrentOperatingMode = newMode;
    }

    public void SetBatteryEjectMode(bool isEjectMode, Action<ConditionCodes> resultCallback)
    {
        // Before Initialize, or on hardware without a battery interface, the callback gets
        // HardwareNotAvailable synchronously.
        if (HardwareLayer?.BatteryStatusInterface == null)
        {
            resultCallback?.Invoke(ConditionCodes.HardwareNotAvailable);
            return;
        }

        HardwareLayer.BatteryStatusInterface.SetBatteryEjectMode(isEjectMode,
            t => OnSetBatteryEjectModeResult(t, resultCallback));
    }

    private void OnSetBatteryEjectModeResult(CommandResults result, Action<ConditionCodes> resultCallback)
    {
        // Any command result other than Success is reported as HardwareCommandFailed.
        if (result == CommandResults.Success)
        {
            resultCallback?.Invoke(ConditionCodes.Success);
        }
        else
        {
            resultCallback?.Invoke(ConditionCodes.HardwareCommandFailed);
        }
    }

    public void Initialize(Action<ConditionInfo> callback)
    {
        mInitCallback = callback;

        // An existing layer is shut down without power removal and rebuilt only in the disposal
        // callback, so the old layer's handlers are detached before the property is replaced.
        if (HardwareLayer != null)
        {
            Log.Write("Disposing HardwareLayer to re-initialize");
            DisposeHardwareLayer(true, false, OnHardwareLayerDisposedPriorToInit);
        }
        else
        {
            InitializeHardwareLayer();
        }
    }

    private void OnHardwareLayerDisposedPriorToInit(CommandResults result)
    {
        InitializeHardwareLayer();
    }

    private void InitializeHardwareLayer()
    {
        // The simulator window gets the mock by casting the property back and is shown
        // immediately.
        if (mSimulatedHardware)
        {
            HardwareLayer = new ToolboxHALMock(Info.Device.SerialNumber);
            mHwSimulatorWindow = new ToolboxHalSimulatorWindow((ToolboxHALMock)HardwareLayer, Info);
            mHwSimulatorWindow.Show();
        }
        else
        {
            HardwareLayer = new HwAbstractionLayer();
        }

        // The initializer is not run here; the published overlay drives it and reports through
        // OnInitializeComplete.
        var initializer = HardwareLayer.GetInitializer(DeviceParameters,
            Info.DeviceConfig);

        Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
            new HardwareInitializerOverlayVM(initializer,
                OnInitializeComplete, GUIStrings.Initializing));
    }

    private void RefreshSupportsLogin()
    {
        // Login needs all four providers plus system-mode support, and any missing piece disables
        // it. Because OnInitializeComplete sets SupportsSetSystemMode from the init result first,
        // a failed initialization leaves SupportsLogin false even when every provider exists.
        if (HardwareLayer.CameraSetInterface == null ||
            HardwareLayer.DrawerStateChangeProvider == null ||
            HardwareLayer.ToolDetectEventProvider == null ||
            HardwareLayer.LockStatusInterface == null ||
            !HardwareLayer.SupportsSetSystemMode)
        {
            SupportsLogin = false;
        }
        else
        {
            SupportsLogin = true;
        }
    }

    private void OnInitializeComplete(ConditionInfo result)
    {
        // HalNotConnectedDeviceWithPairingError counts like Success for system-mode support.
        // Whatever the result, the handlers below are still attached.
        if (result.Condition == ConditionCodes.Success ||
            result.Condition == ConditionCodes.HalNotConnectedDeviceWithPairingError)
        {
            HardwareLayer.SupportsSetSystemMode = true;
        }
        else
        {
            HardwareLayer.SupportsSetSystemMode = false;
        }

        if (HardwareLayer.BatteryStatusInterface != null)
        {
            HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnHardwareBatteryStatusUpdated;
        }

        if (HardwareLayer.ToolDetectEventProvider != null)
        {
            // The monitor is sized by the camera set count and watches the drawer state provider
            // for this session.
            mToolDetector = new ToolDetectionMonitor(Info,
                HardwareLayer.CameraSetInterface.Count(), HardwareLayer.DrawerStateChangeProvider);
            HardwareLayer.ToolDetectEventProvider.ToolDetectionSummaryEvent += OnToolDetectionSummaryEvent;

            if (mSimulatedHardware)
            {
                mHwSimulatorWindow.InjectToolDetectMonitor(mToolDetector);
            }
        }

        if (HardwareLayer.DrawerStateChangeProvider != null)
        {
            HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent +=
                ShowUserTheirIssuedToolsOnDrawerOpen;
            // Completed tool-detection processing is also routed into the drawer-open
            // notification; see OnToolDetectionDataProcessingComplete.
            Info.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>()
                .Subscribe(OnToolDetectionDataProcessingComplete, true);
        }

        if (HardwareLayer.LockStatusInterface != null)
        {
            HardwareLayer.LockStatusInterface.UnexpectedIsLockedStatusChange += OnUnexpectedLockStatusEvent;
        }

        RefreshSupportsLogin();

        // Invoked after RefreshSupportsLogin so the caller already sees the updated SupportsLogin.
        mInitCallback?.Invoke(result);
    }

    private void OnUnexpectedLockStatusEvent(bool isLocked)
    {
        // During Diagnostics, lock changes are only logged. In other modes an unlock publishes
        // SpontaneousUnlockedEvent, while a spontaneous lock is just logged.
        if (mCurrentOperatingMode == DeviceOperatingModes.Diagnostics)
        {
            Log.Write($"Got spontaneous lock status event during diagnostics.  isLocked = {isLocked}.");
        }
        else
        {
            Log.Write($"Got spontaneous lock status event.  isLocked = {isLocked}.");

            if (!isLocked)
            {
                Info.EventManager.GetEvent<SpontaneousUnlockedEvent>().Publish(new object());
            }
        }
    }

    private void ShowUserTheirIssuedToolsOnDrawerOpen(DrawerStateChangeData drawerChangeData)
    {
        // A first failure is logged, then the inner method runs again through an error handler
        // obtained for this condition location; any further failure is left to that handler.
        try
        {
            ShowUserTheirIssuedToolsOnDrawerOpenInner(drawerChangeData);
        }
        catch (Exception)
        {
            Log.Write(Log.Type.Error,
                "Initial attempt threw exception.  Assuming pocket sync conflict and retrying");

            Info.ErrorHandlerFactory.Get(
                    () => ShowUserTheirIssuedToolsOnDrawerOpenInner(drawerChangeData),
                    ConditionLocations.X_SHOW_USER_THEIR_ISSUED_TOOLS_ON_DRAWER_OPEN)
                .Invoke();
        }
    }

    private void ShowUserTheirIssuedToolsOnDrawerOpenInner(DrawerStateChangeData drawerChangeData)
    {
        // Only Normal and Audit produce notifications, and drawer-close events return below.
        if (mCurrentOperatingMode != DeviceOperatingModes.Normal &&
            mCurrentOperatingMode != DeviceOperatingModes.Audit)
        {
            return; // Ignore if in diagnostics mode
        }

        if (!drawerChangeData.IsOpen)
        {
            return;
        }

        List<WcfRoi> toolsForNotification;

        List<IGenericUserFunction> additionalFunctions = new List<IGenericUserFunction>();
        // The connection is disposed at the end of this block, before the overlay is published.
        using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
        {
            connection.Open();
            var roiDb = new RoiDb(connection);
            // The list starts with tools issued to the current employee for this drawer. The
            // wrench badge counts only these, because the count is taken before unconfirmed
            // entries are appended.
            toolsForNotification =
                roiDb.GetListIssuedToUserForDrawer(Info.CurrentEmployee.Id,
                    drawerChangeData.DrawerNumber);
            if (toolsForNotification.Count > 0)
            {
                //Format IssuedToolsForDrawerOpen info
                additionalFunctions.Add(new GenericUserCommandVM($"🔧 {toolsForNotification.Count}",
                    GUIStrings.Issued, (Brush)Application.Current.FindResource("StdWarningBrush"), () => { },
                    Info, ConditionLocations.X_ADDITIONAL_FUNCTIONS_FOR_USER));
            }

            var existingUnconfirmedToolRoisCurrentUser =
                roiDb.GetListUndefinedStatusForDrawerCurrentUser(
                    drawerChangeData.DrawerNumber, Info.CurrentEmployee.Id);
            var existingUnconfirmedToolRoisNotCurrentUser =
                roiDb.GetListUndefinedStatusForDrawerNotCurrentUser(
                    drawerChangeData.DrawerNumber, Info.CurrentEmployee.Id);

            // Captured before the list grows so the confirm lambda keeps whether the current user
            // had stored undefined statuses when the drawer opened.
            var existingStatusesCurrentUser = existingUnconfirmedToolRoisCurrentUser.Count > 0;
            // These are pockets the monitor still holds as unconfirmed; each is resolved to its
            // ROI and appended.
            var activeUnconfirmedPocketIdsForDrawer =
                mToolDetector.GetListOfActiveUnconfirmedPocketIdsForDrawer(
                    drawerChangeData.DrawerNumber);

            foreach (var pocketId in activeUnconfirmedPocketIdsForDrawer)
            {
                toolsForNotification.Add(roiDb.GetByPocketId(pocketId));
            }

            toolsForNotification.AddRange(existingUnconfirmedToolRoisCurrentUser);

            // The badge adds live unconfirmed pockets to stored undefined statuses for the current
            // user; for example, 2 pockets and 1 status show "? 3".
            if (activeUnconfirmedPocketIdsForDrawer.Count > 0 ||
                existingUnconfirmedToolRoisCurrentUser.Count > 0)
            {
                additionalFunctions.Add(new GenericUserCommandVM(
                    $"? {activeUnconfirmedPocketIdsForDrawer.Count + existingUnconfirmedToolRoisCurrentUser.Count}",
                    GUIStrings.Confirm, (Brush)Application.Current.FindResource("StdNeedsVerifyBrush"),
                    () => mToolDetector.ConfirmToolsForDrawer(drawerChangeData.DrawerNumber,
                        existingStatusesCurrentUser, false),
                    Info, ConditionLocations.CONFIRM_TOOL_DETECT_OVERLAY_COMMAND));
            }

            // Another user's unconfirmed entries get a separate badge whose confirm command passes
            // true for both flags.
            if (existingUnconfirmedToolRoisNotCurrentUser.Count > 0)
            {
                toolsForNotification.AddRange(existingUnconfirmedToolRoisNotCurrentUser);
                additionalFunctions.Add(new GenericUserCommandVM(
                    $"👥? {existingUnconfirmedToolRoisNotCurrentUser.Count}",
                    GUIStrings.Confirm, (Brush)Application.Current.FindResource("StdNeedsVerifyBrush"),
                    () => mToolDetector.ConfirmToolsForDrawer(drawerChangeData.DrawerNumber, true, true),
                    Info, ConditionLocations.CONFIRM_TOOL_DETECT_OVERLAY_COMMAND));
            }
        }

        // The overlay appears only when at least one tool was collected; badges are never shown on
        // their own.
        if (toolsForNotification.Count > 0)
        {
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new ToolLocatorDeviceVM(HardwareLayer.DrawerStateChangeProvider,
                    toolsForNotification, drawerChangeData.DrawerNumber,
                    Info.Device.SerialNumber,
                    $"{GUIStrings.DrawerAbbrev} {drawerChangeData.DrawerNumber}",
                    Info, true,
                    additionalFunctions));
        }
    }

    private void OnToolDetectionDataProcessingComplete(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData data)
    {
        if (!data.IsPostDrawerClose)
        {
            // A processing result that is not post-close is replayed as a synthetic drawer-open,
            // so the notification is built again from the newly processed data.
            ShowUserTheirIssuedToolsOnDrawerOpen(new DrawerStateChangeData(data.Drawer, true, true, 0));
        }
    }

    private void OnToolDetectionSummaryEvent(ToolDetectionSummaryData toolDetectionData)
    {
        // Summaries outside Normal and Audit are dropped instead of reaching the monitor.
        if (mCurrentOperatingMode != DeviceOperatingModes.Normal &&
            mCurrentOperatingMode != DeviceOperatingModes.Audit)
        {
            return; // Ignore if in diagnostics mode
        }

        if (mToolDetector != null)
        {
            mToolDetector.ProcessToolDetectionSummary(toolDetectionData);
        }
    }

    /// <summary>
    /// Handlers are detached only for providers that exist, mirroring the conditional attach in
    /// OnInitializeComplete. The callback is passed only to HardwareLayer.Shutdown, so with
    /// shutdown false it is not invoked here. HardwareLayer itself stays assigned.
    /// </summary>
    private void DisposeHardwareLayer(bool shutdown, bool removePower, Action<ToolControlDevice.Hardware.Commands.CommandResults> callback)
    {
        if (HardwareLayer.BatteryStatusInterface != null)
        {
            HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnHardwareBatteryStatusUpdated;
        }

        if (HardwareLayer.DrawerStateChangeProvider != null)
        {
            HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -=
                ShowUserTheirIssuedToolsOnDrawerOpen;

            Info.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>()
                .Unsubscribe(OnToolDetectionDataProcessingComplete);
        }

        if (HardwareLayer.ToolDetectEventProvider != null)
        {
            HardwareLayer.ToolDetectEventProvider.ToolDetectionSummaryEvent -= OnToolDetectionSummaryEvent;
        }

        if (HardwareLayer.LockStatusInterface != null)
        {
            HardwareLayer.LockStatusInterface.UnexpectedIsLockedStatusChange -= OnUnexpectedLockStatusEvent;
        }

        if (mToolDetector != null)
        {
            mToolDetector.Dispose();
            mToolDetector = null;
        }

        if (mHwSimulatorWindow != null)
        {
            mHwSimulatorWindow.Dispose();
            mHwSimulatorWindow = null;
        }

        if (shutdown)
        {
            // With removePower, the configured battery-control delay is used, falling back to 0
            // when unset; without it, the delay is 0.
            HardwareLayer.Shutdown(
                removePower ? DeviceParameters.ServiceParameters.DeviceBatteryControlShutdownDelaySeconds ?? 0 : 0,
                callback);
        }
    }

    public void Shutdown(bool removePower, System.Action<CommandResults> callback)
    {
        Dispose(removePower, callback);
    }

    /// <summary>
    /// Unlike re-initialization, final shutdown also drops the operating-mode subscription made in
    /// the constructor.
    /// </summary>
    private void Dispose(bool removePower, Action<CommandResults> callback)
    {
        Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);

        DisposeHardwareLayer(true, removePower, callback);
    }

    private void OnHardwareBatteryStatusUpdated(ToolControlDevice.Hardware.BatteryStatus.BatteryControlStatus newStatus)
    {
        Info.EventManager.GetEvent<BatteryStatusUpdatedEvent>().Publish(newStatus);
    }

    public void LogIn(Action<ConditionCodes> resultCallback)
    {
        // The helper targets Production mode through the layer's managed system-mode call and
        // reports to resultCallback.
        HardwareLayer.SetSystemModeManaged(new ToolBoxOpenHelper(Info,
            SystemModes.Production, resultCallback));
    }

    public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState,
        Action<CommandResults, object> resultCallback)
    {
        // Session tool detection is finalized before the logout helper starts. The helper runs
        // from its constructor, and its condition code is mapped to Success or Error with the
        // logout data passed along.
        mToolDetector?.FinalizeSessionToolDetection();
        new ToolboxLogoutHelper(HardwareLayer, Info, useLowPowerMode, wasLoggedInWithErrorState,
            x => OnLogoutHelperResult(x, resultCallback));
    }

    private void OnLogoutHelperResult(ToolboxLogoutData data, Action<CommandResults, object> finalCallback)
    {
        if (data.Result == ConditionCodes.Success)
        {
            finalCallback?.Invoke(CommandResults.Success, data);
        }
        else
        {
            finalCallback?.Invoke(CommandResults.Error, data);
        }
    }

    /// <summary>
    /// Locks the device, if open.
    /// Just sends a command allowing the device to take control lock and low power modes but does not wait for a response.
    /// </summary>
    public void SecureHardware(Action<ConditionCodes> resultCallback)
    {
        HardwareLayer.SetSystemModeManaged(new ToolboxUnlockedRecoveryHelper(Info, resultCallback));
    }

    public void AuditStart()
    {
    }
}
