/*
 * Shows live results of service connection diagnostics that are produced elsewhere. On activation
 * it publishes a ServiceDiagnosticsRequestEvent carrying a callback, and status updates arrive
 * through OnStatusUpdated. A start-sentinel update clears the list and refreshes the header, so
 * each run begins fresh. The play option publishes a ServiceConnectionPulseEvent to ask for
 * another run, and finishing publishes null in place of the callback before notifying the optional
 * caller callback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase;
using ToolControlDatabase.Update;

namespace ToolControlGUI.Diagnostics
{
    public class ServiceConnectDiagnosticsVM : AbstractDiagnosticsVM
    {
        private readonly Action<object> mCallback;
        private readonly Action mSettingsCallback;


        /// <summary>
        /// Values start at 1 to match DiagnosticTestMonitor.Key, where 0 means not set.
        /// </summary>
        public enum DiagnosticTests
        {
            TestStartSentinel = 1,
            ChannelCreate,
            TimeSync,
            TcpPing,
            Ping,
            ServiceConnect,
            SoftwareDownload,
            TestInfo,
        }

        /// <summary>
        /// Only the start sentinel uses the given location; the others use fixed locations, and
        /// only TestInfo uses details, as its display name.
        /// </summary>
        public static DiagnosticTestMonitor TestMonitorFactory(DiagnosticTests test, ConditionLocations location, string details = null)
        {
            switch (test)
            {
                case DiagnosticTests.TestStartSentinel:
                    // The name includes the current time in long time format, so the first entry
                    // of each run shows when it started.
                    return new DiagnosticTestMonitor((int)test, string.Format("{0} - {1} {2:T}", GUIStrings.Diagnostics, GUIStrings.Start, DateTime.Now), location);
                case DiagnosticTests.ChannelCreate:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.ServiceConnection + ": " + GUIStrings.Create, ConditionLocations.ServiceConnectDiagnosticsVM_ChannelCreate);
                case DiagnosticTests.TimeSync:
                    // TimeSync gets the custom-state monitor, so callers must finish it with a
                    // state value.
                    return new DiagnosticsCustomCurrentStateTestMonitor((int)test, GUIStrings.TimeSync, ConditionLocations.ServiceConnectDiagnosticsVM_TimeSync);
                case DiagnosticTests.TcpPing:
                    return new DiagnosticTestMonitor((int)test,"TCP Ping", ConditionLocations.ServiceConnectDiagnosticsVM_TcpPing);
                case DiagnosticTests.Ping:
                    // The trailing true marks PING as warning only.
                    return new DiagnosticTestMonitor((int)test,"PING", ConditionLocations.ServiceConnectDiagnosticsVM_Ping, true);
                case DiagnosticTests.ServiceConnect:
                    return new DiagnosticTestMonitor((int)test,GUIStrings.ServiceConnection, ConditionLocations.ServiceConnectDiagnosticsVM_ServiceConnect);
                case DiagnosticTests.SoftwareDownload:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.SoftwareUpdate, ConditionLocations.ServiceConnectDiagnosticsVM_SoftwareDownload);
                case DiagnosticTests.TestInfo:
                    // Marked info only rather than warning.
                    return new DiagnosticTestMonitor((int)test, details, ConditionLocations.ServiceConnectDiagnosticsVM_TestInfo, false, true);
                default:
                    // Reached for values outside the enum, for example a cast 0.
                    throw new NotImplementedException(test.ToString());
            }
        }

        public ServiceConnectDiagnosticsVM(IDisplayManagerInfo info, Action settingsCallback, string systemIdOverride = null, Action<object> callback = null) 
            : base(GUIStrings.Diagnostics + ": " + GUIStrings.ServiceConnection, info, systemIdOverride)
        {
            mCallback = callback;
            mSettingsCallback = settingsCallback;

            // The play button asks for a retry through RequestRetry.
            mMenuOptionsCollection.Add(new MainMenuItem("▶", RequestRetry, ConditionLocations.ServiceConnectDiagnosticsVM_RequestRetry, false, false));
            UpdateTestInfo();
        }

        protected override void OnFinished()
        {
            // Publishes null in place of the callback sent by Activate.
            Info.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Publish(null);
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        public override void Activate()
        {
            base.Activate();
            Info.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Publish((item) => { OnStatusUpdated(item); });
        }

        private void OnStatusUpdated(DiagnosticTestMonitor update)
        {
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                if (update != null)
                {
                    // A sentinel marks a new run: the old results are dropped and the header gets
                    // a new time stamp before the sentinel itself is added.
                    if (update.Key == (int)DiagnosticTests.TestStartSentinel)
                    {
                        ClearTestItems();
                        UpdateTestInfo();
                    }
                    AddTestItem(update);
                }
            }, ConditionLocations.ServiceConnectDiagnosticsVM_StatusUpdated);
        }

        private void RequestRetry()
        {
            Info.EventManager.GetEvent<ServiceConnectionPulseEvent>().Publish(true);
        }

        protected override bool CancelCommandCanExecute()
        {
            // Unlike the base rule, Cancel stays enabled while a process is active.
            return true;
        }

        protected override bool SettingsCommandCanExecute()
        {
            // The settings command is available only when a settings callback was supplied.
            return mSettingsCallback != null;
        }

        protected override void SettingsCommandExecute()
        {
            mSettingsCallback?.Invoke();
        }
    }
}
