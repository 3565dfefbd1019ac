/*
 * Runs one employee's tool-crib session. The constructor looks up the current device's inventory
 * location, builds the tool list view model and subscribes to scan events. Each non-blank scan is
 * tested in a fixed order: command letter, employee badge, tool tag (through the tool list), then
 * tracking bag tag, and the first match ends the chain. A session-employee badge scan or the
 * commit command starts a commit, and a lock-guarded flag keeps a second commit from starting
 * while one is running. Tools confirmed from tracking bags build up in a shared list that is
 * handed to each commit, and a successful commit plays a sound and passes the signature string to
 * the exit callback.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.InProcess;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;

namespace ToolControlGUI.ToolCrib
{
    public class BaseEmployeeSessionManager
    {
        #region Fields

        /// <summary>
        /// Supplies the connection string, event manager, service interface and error handler
        /// factory used by every part of the session.
        /// </summary>
        protected IDisplayManagerInfo mInfo;
        /// <summary>
        /// Guards only the reads and writes of mIsCommitting, which happen in ExecuteCommit and
        /// OnProcessorFinished and can be reached from the background scan thread.
        /// </summary>
        private readonly object mCommitLock = new object();
        /// <summary>
        /// Read once in the constructor from the current device row and passed to every commit; it
        /// is null when no device row or inventory location is found.
        /// </summary>
        private readonly int? mLocalLocationId;
        private readonly WcfConfig mConfig;
        /// <summary>
        /// Filled by the tracking bag confirmation callback and given to each commit processor
        /// along with the tool list snapshot.
        /// </summary>
        private readonly List<IToolDisplay> mConfirmedTools = new List<IToolDisplay>();
        /// <summary>
        /// Holds a wrapper around the caller's callback rather than the callback itself, so
        /// ExitCallbackInvoke decides how it is called.
        /// </summary>
        private readonly Action<string> mExitCallback;
        /// <summary>
        /// Set at the start of ExecuteCommit and cleared only in OnProcessorFinished; commit
        /// requests that arrive in between are logged and dropped.
        /// </summary>
        protected bool mIsCommitting;

        /// <summary>
        /// While scanIgnore is true we ignore scan events
        /// </summary>
        private bool mScanIgnore;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Returns this instance on the base; it is virtual so a derived class can return another
        /// manager.
        /// </summary>
        public virtual BaseEmployeeSessionManager HardwareLayer { get { return this; } }

        public WcfEmployee Employee { get; }

        /// <summary>
        /// Always true on the base class.
        /// </summary>
        public bool IsEmployeeLoggedIn { get { return true; } }

        #endregion

        #region ViewModels

        public ToolCribToolListVM ToolListManager { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// deviceLocationId goes only to the tool list view model, while the location passed to
        /// commits comes from the database device lookup below.
        /// </summary>
        public BaseEmployeeSessionManager(IDisplayManagerInfo info, Action<string> exitCallback, WcfEmployee responsibleEmployee, int deviceLocationId, WcfConfig config)
        {
            mInfo = info;
            // The lambda calls the virtual ExitCallbackInvoke when it runs, so a derived class
            // override applies even though this field is set in the base constructor.
            mExitCallback = (sigString) =>
            {
                ExitCallbackInvoke(exitCallback, sigString);
            };
            Employee = responsibleEmployee;
            mConfig = config;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                mLocalLocationId = (new WcfDeviceGetter(conn, null, null)).GetForCurrentDevice()?.InventoryLocationId;
            }

            // CanExecute is always true; repeated executions are filtered by the mIsCommitting
            // check in ExecuteCommit instead.
            CommitCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdvancedCommand_EmployeeSession_CommitCommand_BaseEmployeeSessionManager, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = (x) => ExecuteCommit(),
                CanExecuteDelegate = (x) => true
            };
            ToolListManager = new ToolCribToolListVM(mInfo, responsibleEmployee, deviceLocationId);
            // The handler runs on a background thread, and the final true keeps a strong reference
            // to it, so this instance stays subscribed until Dispose or OnScanIgnoreEvent
            // unsubscribes it.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Subscribe(OnScanIgnoreEvent, true);
        }
        #endregion Constructor

        /// <summary>
        /// Has to be called to end the session, because both event subscriptions hold strong
        /// references to this instance.
        /// </summary>
        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Unsubscribe(OnScanIgnoreEvent);
            ToolListManager?.Dispose();
        }

        protected virtual void ExitCallbackInvoke(Action<string> callback, string sigString)
        {
            callback?.Invoke(sigString);
        }

        #region Commit Logic------------------------------------------------------------------------------

        public ICommand CommitCommand { get; }

        /// <summary>
        /// The flag is tested and set inside the lock, and the processor is built outside it.
        /// hardCancel true makes the processor start with the Cancel finish type instead of Normal.
        /// </summary>
        protected void ExecuteCommit(bool hardCancel = false)
        {
            lock (mCommitLock)
            {
                if (mIsCommitting)
                {
                    Log.Write("Ignoring commit request while already committing");
                    return;
                }
                mIsCommitting = true;
            }
            // The receipt header holds the crib label, employee name, current time and a summary
            // such as "3 Issued, 1 Returned", and the receipt body lists the issued tools followed
            // by the returned tools.
            var commitProcessor = new ToolCribTransactionCommitProcess(ToolListManager.Tools.ToList(), mConfirmedTools, mInfo, mLocalLocationId, Employee, mConfig, PreCommitIsValidAction, CommitFailedAction,
                printReceiptCallback: tools => Printer.ReceiptMaker.PrintToolDetailsReceipt(mInfo, new[] { GUIStrings.ToolCrib, Employee.DisplayName, DateTime.Now.ToString(),
                    $"{tools.toolsIssued.Count} {GUIStrings.Issued}, {tools.toolsReturned.Count} {GUIStrings.Returned}" }, tools.toolsIssued.Concat(tools.toolsReturned)));
            // OnProcessorFinished is the callback that clears mIsCommitting once this commit ends.
            commitProcessor.Start(OnProcessorFinished, hardCancel ? OverlayFinishTypes.Cancel : OverlayFinishTypes.Normal);
        }

        /// <summary>
        /// Pauses tool list updates before the commit and always returns true, so the commit is
        /// never blocked here.
        /// </summary>
        private bool PreCommitIsValidAction()
        {
            ToolListManager.UpdateToolUpdatePause(true);
            return true;
        }

        /// <summary>
        /// Resumes tool list updates when a commit fails.
        /// </summary>
        private void CommitFailedAction()
        {
            ToolListManager.UpdateToolUpdatePause(false);
        }

        /// <summary>
        /// Clears the flag for every result so a new commit can start, but only a Success condition
        /// plays the sound and ends the session.
        /// </summary>
        private void OnProcessorFinished(CommitProcessResults results)
        {
            lock (mCommitLock)
            {
                mIsCommitting = false;
            }
            if (results.Result.Condition == ConditionCodes.Success)
            {
                new PleaseWaitVM(() =>
                {
                    mInfo.EventManager?.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Success));
                    mExitCallback?.Invoke(results.SignatureString);
                }, GUIStrings.PleaseWait, mInfo, ConditionLocations.BaseEmployeeSessionManager_OnProcessorFinished).Launch();
            }
        }

        #endregion------------------------------------------------------------------------------

        #region Scanning Logic---------------------------------------------------------

        /// <summary>
        /// The order of checks decides meaning: a scan of "R" is always taken as a command, even if
        /// it also matches a badge or a tag.
        /// </summary>
        private void OnScanEvent(UserScanData scan)
        {
            // Acts as a second guard, because the ignore handler also unsubscribes this method.
            if (mScanIgnore)
            {
                return;
            }
            var scannedString = scan.ScanValue;
            if (string.IsNullOrWhiteSpace(scannedString))
            {
                return;
            }

            if (CheckForCommandScan(scannedString))
            {
                return;
            }

            // Opens a database connection for every scan that reaches this step.
            if (CheckForEmployeeBadgeScan(scan))
            {
                return;
            }

            if (ToolListManager.CheckForTagScan(scannedString))
            {
                return;
            }

            // The result is discarded; a scan that matches nothing has no further effect.
            CheckForTrackingTagScan(scannedString);
        }

        /// <summary>
        /// Checks to see if the scanned value belongs to a tracking bag and if so
        /// asks the user to confirm the bag's contents
        /// </summary>
        /// <param name="trackingTag">User scan string to check</param>
        /// <returns>Whether the scanned value is a tracking bag tag</returns>
        private bool CheckForTrackingTagScan(string trackingTag)
        {
            // Set inside the nested delegates and stays false when there is no service interface
            // or the wrapped call fails.
            var isTrackingTag = false;
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BaseEmployeeSessionManager_CheckForTrackingTagScan, mInfo,
                () =>
                {
                    if (mInfo.ServiceInterface != null)
                    {
                        ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.BaseEmployeeSessionManager_CheckForTrackingTagScan, () =>
                        {
                            var bag = mInfo.ServiceInterface.TrackingBagGet(trackingTag);
                            isTrackingTag = bag != null;
                            // When bag is null, bag?.NumberOfToolsInProcess is null, not 0, so
                            // that branch is skipped. An empty bag still counts as a tracking tag
                            // but only shows a message.
                            if (bag?.NumberOfToolsInProcess == 0)
                            {
                                Log.Write($"Service says tracking bag {trackingTag} ({bag.Id}) is empty");
                                var message = $"{GUIStrings.TrackingBag}: {GUIStrings.Empty} ({trackingTag})";
                                new MessageOverlayVM(message, mInfo).Launch();
                            }
                            else if (isTrackingTag)
                            {
                                Log.Write($"Service says tag {trackingTag} has trackingId {bag.Id}");
                                ToolDisplayCache toolCache;
                                // The cache is built while the connection is open; the service
                                // calls that follow run after it has been closed.
                                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                {
                                    conn.Open();
                                    toolCache = new ToolDisplayCache(conn, mInfo.UserDefinedFieldCache);
                                }
                                // Personal tools become drop-off displays, and the tracking items
                                // returned for the same bag are appended to the same list.
                                var tools = mInfo.ServiceInterface.PersonalToolsGetByTrackingId(bag.Id)
                                    .Select(pt => (IToolDisplay)new DropOffPersonalTool(pt, toolCache))
                                    .ToList();
                                var trackingItems = mInfo.ServiceInterface.GetToolsByTrackingId(bag.Id);
                                if (trackingItems.Length != 0)
                                {
                                    tools.AddRange(trackingItems.Select(tt => ToolDisplayFactory.CreateToolDisplay(tt, toolCache, StatusTypeSupportedDevices.ToolCribTool)));
                                }
                                // When the user confirms, the confirmed tools are added to
                                // mConfirmedTools for the next commit.
                                new TrackingBagConfirmContentsVM(tools, new ToolDisplayBag(bag), mInfo, confirmedTools =>
                                {
                                    mConfirmedTools.AddRange(confirmedTools);
                                }).Launch();
                            }
                        }, true);
                    }
                }, null);
            return isTrackingTag;
        }

        /// <summary>
        /// Unsubscribes only on a change from not ignoring to ignoring, and resubscribes only on
        /// the reverse change. For example, true, true, false gives one unsubscribe followed by one
        /// resubscribe.
        /// </summary>
        private void OnScanIgnoreEvent(bool ignore)
        {
            //if ignore and not already ignoring unsubscribe
            if (mScanIgnore)
            {
                //else if not ignoring and already have ignored resubscribe
                if (!ignore)
                {
                    mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
                }
            }
            else if (ignore)
            {
                mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            }
            mScanIgnore = ignore;
        }

        /// <summary>
        /// Matches case-sensitively and exactly: "I" switches to issue mode, "R" to return mode,
        /// and "i" or "R " falls through to the other checks.
        /// </summary>
        private bool CheckForCommandScan(string scannedString)
        {
            switch (scannedString)
            {
                case "I":
                    ToolListManager.SessionToolChange.ReturnMode = false;
                    break;
                case "R":
                    ToolListManager.SessionToolChange.ReturnMode = true;
                    break;
                default: return false;
            }
            return true;
        }

        /// <summary>
        /// Any badge that matches an employee uses up the scan. A matching session employee starts
        /// a commit unless the scan is a repeat; if Employee is null the ids never match, so the
        /// non-session handler runs.
        /// </summary>
        private bool CheckForEmployeeBadgeScan(UserScanData scanData)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var employee = new EmployeeDb(conn).GetByBadge(scanData.ScanValue);
                if (employee != null)
                {
                    if (Employee?.Id == employee.Id)
                    {
                        if (!scanData.RepeatedScan)
                        {
                            Log.Write("Session Employee badge scan detected ... starting commit: " + scanData.LogInfo());
                            ExecuteCommit();
                        }
                    }
                    else
                    {
                        Log.Write("Non-Session Employee badge scan detected ... starting handler: " + scanData.LogInfo());
                        NonSessionEmployeeScanHandler(conn, scanData, employee);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The connection passed in is the one from CheckForEmployeeBadgeScan and is disposed when
        /// that method returns.
        /// </summary>
        protected virtual void NonSessionEmployeeScanHandler(DbConnection dbConnection, UserScanData scanData, WcfEmployee employee)
        {
            // This does nothing on the base.
        }

        #endregion----------------------------------
    }
}
