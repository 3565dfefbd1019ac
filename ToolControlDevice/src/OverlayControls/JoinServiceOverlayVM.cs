/*
 * Runs the device's join-to-service overlay. On activation it takes the connection details, asking
 * for them first when none were given. It runs a clock check and a TCP test against the service
 * host. Only if the TCP test connects does it start a background worker that does the join and
 * streams progress lines into the status list. Logins are blocked from construction until
 * OnFinished re-enables them and passes the success flag to the caller's callback. The
 * ProcessActive and Successful flags gate the menu buttons, Cancel and Finish, so diagnostics
 * cannot run during a join or after success.
 */
using Common;
using MigrationLegacy;
using System;
using System.ComponentModel;
using System.IO;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlHardware;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlDevice.Login;

namespace ToolControlDevice.OverlayControls
{
    public class JoinServiceOverlayVM : AbstractDiagnosticsDeviceVM
    {
        #region Fields

        /// <summary>
        /// Connection details in use. They are replaced whenever the entry dialog or a retry hands
        /// back info, and they stay null until then if none were passed in.
        /// </summary>
        private JoinServiceInfo mJoinInfo;

        private readonly string mDeviceSerialNumber;

        /// <summary>
        /// Worker for the running join. StartJoinProcess sets it and the completion handler
        /// disposes and clears it, so it is non-null only while a join is in flight;
        /// CancelCommandExecute relies on that.
        /// </summary>
        private BackgroundWorker mJoinBGW;

        /// <summary>
        /// Invoked from OnFinished with the boxed Successful flag, so a cancelled or failed run
        /// reports false.
        /// </summary>
        private readonly Action<object> mCallback;

        /// <summary>
        /// The join worker factory receives the negation of this flag.
        /// </summary>
        private readonly bool mLaunchedAtStartup;

        #endregion

        #region Properties

        private bool CancellationPending { set; get; }

        #endregion

        #region Constructor

        public JoinServiceOverlayVM(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, Action<object> callback,
            bool launchedAtStartup)
            : base(ToolControlSystem.LocalizedText.GUIStrings.ServiceConnection, info)
        {
            // The check comes before any side effect, so an overlay that fails to construct never
            // blocks logins.
            if (string.IsNullOrWhiteSpace(deviceSerialNumber))
            {
                throw new ArgumentException("Must provide serial number");
            }

            //Prevent logins
            Info.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, nameof(JoinServiceOverlayVM), "Prevent logins", null));

            mCallback = callback;
            mInfo = info;
            mJoinInfo = joinInfo;
            mDeviceSerialNumber = deviceSerialNumber;
            mLaunchedAtStartup = launchedAtStartup;

            // Menu entries for the three manual diagnostics, the credential edit and the retry.
            // Selecting any of them is gated by MenuOptionSelectCommandCanExecute.
            mMenuOptionsCollection.Add(new MainMenuItem("🕑", () => TimeTestCommandExecute(),
                            ConditionLocations.GUI_Setup_JoinService_Progress_TimeTestButton, true, false));
            mMenuOptionsCollection.Add(new MainMenuItem("PING", () => PingTestCommandExecute(),
                            ConditionLocations.GUI_Setup_JoinService_Progress_PingTestButton, true, false));
            mMenuOptionsCollection.Add(new MainMenuItem("TCP", () => TcpPingCommandExecute(),
                            ConditionLocations.GUI_Setup_JoinService_Progress_TcpPingTestButton, true, false));
            mMenuOptionsCollection.Add(new MainMenuItem("✏", () => ChangeCredentialsCommandExecute(),
                            ConditionLocations.GUI_Setup_JoinService_Progress_ChangeCredentialsButton, false, false));
            mMenuOptionsCollection.Add(new MainMenuItem("▶", () => RetryJoinCommandExecute(),
                            ConditionLocations.GUI_DiagnosticsMenu_LoginTest_StartLoginTestButton, false, false));
        }

        protected override bool MenuOptionSelectCommandCanExecute(IMenuButtonProvider option)
        {
            // Buttons are blocked while any test or join runs, and for good once a join has
            // succeeded.
            return !ProcessActive && !Successful;
        }

        #endregion

        #region Commands

        private void ChangeCredentialsCommandExecute()
        {
            Log.Write("User input");
            // Opens the entry dialog prefilled with the current details. Its result goes through
            // OnJoinInfoAcquired, so confirming reruns the tests and the join, while a null result
            // closes the overlay.
            new DeviceJoinServiceInfoEntryVM(mJoinInfo, Info, OnJoinInfoAcquired);
        }

        private void RetryJoinCommandExecute()
        {
            Log.Write("User input");
            // Reruns the full test-then-join sequence with the unchanged details.
            OnJoinInfoAcquired(mJoinInfo);
        }

        /// <summary>
        /// Manual diagnostics run on the calling thread. ProcessActive is raised for their
        /// duration, and the finally clears it even if the test throws.
        /// </summary>
        private void PingTestCommandExecute()
        {
            Log.Write("User input");
            ProcessActive = true;
            try
            {
                PingTestWrapped();
            }
            finally
            {
                ProcessActive = false;
            }
        }

        /// <summary>
        /// Sends one ICMP echo to the service host and appends the outcome. Any exception becomes a
        /// status line, preferring the inner exception's message, and is reported as a failure.
        /// </summary>
        private bool PingTestWrapped()
        {
            bool pingSuccessful = false;
            try
            {
                string url = mJoinInfo.ServiceURL;
                AddStatusMessage($@"Pinging {url}" + "\n");
                string message;
                pingSuccessful = PingTestInner(url, out message);
                AddStatusMessage(message);
            }
            catch (Exception ex)
            {
                AddStatusMessage(ex.InnerException?.Message ?? ex.Message);
            }
            return pingSuccessful;
        }

        private bool PingTestInner(string url, out string message)
        {
            bool pingSuccessful = false;
            using (var pinger = new System.Net.NetworkInformation.Ping())
            {
                // RoundtripTime and Address are shown only on Success; any other status, for
                // example TimedOut, is shown by its enum name.
                var reply = pinger.Send(url);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    message = $@"{GUIStrings.PingReplyFrom} {reply.Address} : {reply.RoundtripTime} ms";
                    pingSuccessful = true;
                }
                else
                {
                    message = reply.Status.ToString();
                }
            }
            return pingSuccessful;
        }

        private void TimeTestCommandExecute()
        {
            Log.Write("User input");
            ProcessActive = true;
            try
            {
                TimeTestWrapped();
            }
            finally
            {
                ProcessActive = false;
            }
        }

        /// <summary>
        /// Reads the service host's clock over WMI, shows it next to the device clock in local
        /// time, and then tries to set the device clock from the remote value. When setting the
        /// clock fails, it only warns if the clocks differ by five minutes or more in either
        /// direction.
        /// </summary>
        private bool TimeTestWrapped()
        {
            bool testSuccessful = false;

            try
            {
                string url = mJoinInfo.ServiceURL;
                AddStatusMessage(GUIStrings.Requesting + ": " + GUIStrings.Time + $@" ({url})" + "\n");

                var remoteTime = SystemTimeHelper.GetRemoteMachineDateTime_Wmi(url, true);

                if (remoteTime.HasValue)
                {
                    //convert to local time for display
                    var remoteLocalTime = remoteTime.Value.ToLocalTime();
                    AddStatusMessage(remoteLocalTime + $@" ({url})");

                    DateTime localTime = DateTime.Now;
                    AddStatusMessage(localTime + $@" ({GUIStrings.Device})");

                    // The unconverted remote value goes to the setter; the local-time conversion
                    // above is used only for display and for the difference below.
                    bool syncDone = SystemTimeHelper.SetSystemTimeUtc_Kernel(remoteTime.Value);

                    if (syncDone)
                    {
                        AddStatusMessage($@"{GUIStrings.TimeSync}: {GUIStrings.Success}");
                    }
                    else
                    {
                        // The difference is positive when the remote clock is ahead. For example,
                        // remote 10:07 against device 10:00 gives +7.00 minutes and the "url >
                        // device" warning, while -3.00 falls in the OK band.
                        var diff = remoteLocalTime - localTime;
                        if (diff.TotalMinutes >= 5)
                        {
                            AddStatusMessage($@"{GUIStrings.Warning}: {url} > {GUIStrings.Device} ({diff.TotalMinutes:0.00} {GUIStrings.Minutes})");
                        }
                        else if (diff.TotalMinutes <= -5)
                        {
                            AddStatusMessage($@"{GUIStrings.Warning}: {url} < {GUIStrings.Device} ({diff.TotalMinutes:0.00} {GUIStrings.Minutes})");
                        }
                        else
                        {
                            AddStatusMessage($@"{GUIStrings.Time}: {GUIStrings.OK}");
                        }
                    }
                }
                else
                {
                    AddStatusMessage($@"{GUIStrings.UnknownError}: ({url})");
                }
            }
            catch (Exception ex)
            {
                AddStatusMessage(ex.Message);
            }
            return testSuccessful;
        }

        private void TcpPingCommandExecute()
        {
            Log.Write("User input");
            ProcessActive = true;
            try
            {
                TcpPingTestWrapped();
            }
            finally
            {
                ProcessActive = false;
            }
        }

        /// <summary>
        /// Tries a TCP connection to ServiceURL on ServicePort. RunTestsThenStartProcess uses the
        /// boolean result to decide whether to start the join.
        /// </summary>
        private bool TcpPingTestWrapped()
        {
            bool pingSuccessful = false;
            try
            {
                string url = mJoinInfo.ServiceURL;
                int port = mJoinInfo.ServicePort;
                AddStatusMessage($@"TCP {GUIStrings.Connecting}: {url} {GUIStrings.Port} {port}" + "\n");

                string message;
                pingSuccessful = TcpPingTestInner(url, port, out message);
                AddStatusMessage(message);
            }
            catch (Exception ex)
            {
                AddStatusMessage(ex.Message);
            }
            return pingSuccessful;
        }

        private bool TcpPingTestInner(string url, int port, out string message)
        {
            bool joinSuccessful = false;
            // An IPv4 stream socket is used with an asynchronous connect, so the attempt can be
            // bounded by the wait below.
            var sock = new System.Net.Sockets.Socket(
                System.Net.Sockets.AddressFamily.InterNetwork,
                System.Net.Sockets.SocketType.Stream,
                System.Net.Sockets.ProtocolType.Tcp);
            var result = sock.BeginConnect(url, port, null, null);

            // Wait for 8 seconds
            result.AsyncWaitHandle.WaitOne(8000, true);

            // Connected is checked instead of the wait result. EndConnect runs only on success, so
            // an attempt still pending after 8 seconds is abandoned by Close.
            if (sock.Connected)
            {
                sock.EndConnect(result);
                joinSuccessful = true;
                message = GUIStrings.Success;
            }
            else
            {
                // IsBound separates a failure after the socket obtained a local endpoint, shown as
                // the port not being connected, from one that never got that far, shown as a
                // connection error.
                message = sock.IsBound
                    ? GUIStrings.Port + ": " + GUIStrings.NotConnected
                    : GUIStrings.ConnectionError;
            }

            sock.Close();
            return joinSuccessful;
        }

        /// <summary>
        /// Runs when the overlay is shown. Supplied details start the test-then-join sequence at
        /// once.
        /// </summary>
        public override void Activate()
        {
            if (mJoinInfo != null)
            {
                OnJoinInfoAcquired(mJoinInfo);
            }
            else
            {
                //Launches the entry VM, then it will call OnJoinInfoAcquired on completion
                new DeviceJoinServiceInfoEntryVM(null, Info, OnJoinInfoAcquired);
            }
        }

        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            // While busy, cancel only signals the join worker. During diagnostics mJoinBGW is
            // null, so cancel does nothing and the overlay stays open. When idle, cancel closes
            // the overlay.
            if (ProcessActive)
            {
                if (mJoinBGW != null)
                {
                    mJoinBGW.CancelAsync();
                }
            }
            else //Don't have to cancel
            {
                OnFinished();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shared continuation for Activate, the entry dialog and retry. A null result means the
        /// user backed out, so the overlay closes with Successful still false.
        /// </summary>
        private void OnJoinInfoAcquired(JoinServiceInfo joinInfo)
        {
            mJoinInfo = joinInfo;

            if (mJoinInfo == null)
            {
                Log.Write("Null info returned, exiting");
                OnFinished();
            }
            else
            {
                RunTestsThenStartProcess();
            }
        }

        private void RunTestsThenStartProcess()
        {
            // The flag is set before the background task starts, so the buttons lock immediately.
            ProcessActive = true;

            ClearStatusMessages();
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.GUI_DiagnosticsMenu_LoginTest_StartLoginTestButton, mInfo,
                () =>
                {
                    try
                    {
                        // The clock check is informational; its result does not affect what
                        // follows.
                        TimeTestWrapped();

                        var tcpSuccessful = TcpPingTestWrapped();

                        if (tcpSuccessful)
                        {
                            // ProcessActive stays true here, and the worker's completion handler
                            // clears it.
                            StartJoinProcess();
                        }
                        else
                        {
                            // After a failed TCP test, the ICMP ping adds reachability output
                            // before the failure line.
                            PingTestWrapped();

                            AddStatusMessage(GUIStrings.Diagnostics + ": " + GUIStrings.Failed);

                            ProcessActive = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Clears the busy flag before rethrowing, so an exception in the sequence
                        // does not leave the buttons locked.
                        ProcessActive = false;
                        throw;
                    }
                });
        }

        private void StartJoinProcess()
        {
            ProcessActive = true;

            // The worker's progress reports must carry a string UserState, because
            // OnBGWProgressChanged casts it.
            mJoinBGW = JoinServiceBGWFactory.Get(mInfo, mDeviceSerialNumber, mJoinInfo, !mLaunchedAtStartup);

            // Handlers are attached before RunWorkerAsync, so no progress or completion event is
            // missed.
            mJoinBGW.ProgressChanged += OnBGWProgressChanged;
            mJoinBGW.RunWorkerCompleted += OnBGWRunWorkerCompleted;
            mJoinBGW.RunWorkerAsync();
        }

        private void OnBGWRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is detached and disposed first, so a later cancel finds mJoinBGW null and
            // does not signal a finished worker.
            mJoinBGW.ProgressChanged -= OnBGWProgressChanged;
            mJoinBGW.RunWorkerCompleted -= OnBGWRunWorkerCompleted;
            mJoinBGW.Dispose();
            mJoinBGW = null;

            // An error takes precedence over cancellation. Only a run with no error that was not
            // cancelled sets Successful, which enables Finish and disables Cancel and the buttons.
            if (e.Error != null)
            {
                // A ToolControlException gets a formatted description; any other exception shows
                // only a generic error line.
                if (e.Error is ToolControlException)
                {
                    var aliveTestFailedException = (ToolControlException)e.Error;
                    AddStatusMessage(ExceptionHelper.DisplayStringForToolControlException(aliveTestFailedException));
                }
                else
                {
                    AddStatusMessage(GUIStrings.Error);
                }
            }
            else
            {
                if (e.Cancelled)
                {
                    AddStatusMessage(GUIStrings.Cancelled);
                }
                else
                {
                    Successful = true;
                    AddStatusMessage(GUIStrings.Finished);
                }
            }

            ProcessActive = false;
        }

        private void OnBGWProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The cast accepts a string or null; a UserState of any other type throws
            // InvalidCastException.
            AddStatusMessage((string)e.UserState);
        }

        #endregion

        #region CommandCanExecute

        protected override bool CancelCommandCanExecute()
        {
            // Cancel and Finish are mutually exclusive; after a successful join only Finish is
            // available.
            return !Successful;
        }

        protected override bool FinishCommandCanExecute()
        {
            return Successful;
        }

        #endregion

        #region AbstractOverlayVM Overrides

        protected override void OnFinished()
        {
            // Flushes the log, lifts the login block set in the constructor, closes through the
            // base, and only then reports the outcome to the caller.
            Log.Flush();
            //Re-enable logins
            Info.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, nameof(JoinServiceOverlayVM), "Re-enable logins", null));
            base.OnFinished();
            mCallback?.Invoke(Successful);
        }

        #endregion

    }
}
