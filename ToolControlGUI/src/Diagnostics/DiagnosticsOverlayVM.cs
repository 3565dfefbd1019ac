/*
 * Collects diagnostic files chosen by the user into one zip archive at a path picked through a
 * file picker. The view model moves between input, progress and success modes. Starting a run
 * checks that at least one option is set. A background task then opens the zip and adds service
 * logs, device data files and local logs directly, while sending asynchronous transfer requests
 * for device logs, Windows event logs, the device database and the device config log. Completed
 * transfers arrive through a subscribed event, are queued under a shared lock and are drained by a
 * dedicated thread that adds matching files and closes the zip. Cancelling sets a volatile flag
 * and pulses the lock so a waiting thread exits and closes the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Common;
using ToolControlDatabase.Getters;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlOperations.EventLog;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlGUI.ServiceInterface.ServiceOperationWrapper;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// View model behind the diagnostics overlay; the optional device location id decides whether
    /// device options are offered and whether file-transfer events are watched at all.
    /// </summary>
    public class DiagnosticsOverlayVM : AbstractStandardDeviceOverlayVM
    {
        #region private members

        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Null when the overlay is opened without a device; every device-side option and request
        /// below is gated on HasValue.
        /// </summary>
        private readonly int? mDeviceLocationId;
        /// <summary>
        /// The location type and serial number are looked up in the constructor only when a device
        /// location id is given; they choose and tag the requests built by GetDeviceDataList.
        /// </summary>
        private readonly LocationTypes mDeviceLocationType;
        private readonly string mDeviceSerialNumber = null;
        /// <summary>
        /// Filled by OnFileTransferComplete on the event side and drained by
        /// BackgroundDeviceFileTransfer; every access happens while holding mLockObject.
        /// ProgressMode does not clear it, so records left from earlier events stay until the
        /// background thread skips them as non-matching.
        /// </summary>
        private readonly Queue<WcfFileTransferRequest> mDeviceFileTransferQueue;
        /// <summary>
        /// Written by the cancel command, InputMode and ProgressMode, and read by the start task
        /// and the background thread; volatile so a cancel set on one thread is seen by the loops
        /// on the others.
        /// </summary>
        private volatile bool mCancelled = false;
        /// <summary>
        /// The update records returned by this run's asynchronous requests. ProgressMode clears
        /// them, the start task sets those it sends, and the background thread reads them to decide
        /// what to wait for and to match incoming uploads by serial number.
        /// </summary>
        private WcfFileTransferRequest mDeviceFilesRequest = null;
        private WcfFileTransferRequest mDeviceDbRequest = null;
        private WcfFileTransferRequest mDeviceWindowsEventLogRequest = null;
        private WcfFileTransferRequest mDeviceConfigLogRequest = null;
        /// <summary>
        /// One monitor both guards the transfer queue and carries the Wait/Pulse signalling between
        /// the event handler, the cancel command and the background thread.
        /// </summary>
        private readonly object mLockObject = new object();

        private bool mShowInputControls = false;
        private bool mShowProgressLog = false;
        private bool mShowSuccess = false;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Holds every progress line of the current run; ProgressMode clears it and the ProgressLog
        /// setter appends to it.
        /// </summary>
        private StringBuilder mProgressLog = new StringBuilder();
        private bool mIncludeServiceLog;
        private bool mIncludeLocalLog;
        private bool mIncludeDeviceLog;
        private bool mIncludeDeviceConfigLog;
        private bool mIncludeDeviceData;
        private bool mIncludeDeviceWindowsEventLogs;
        private bool mIncludeDeviceDatabase;

        #endregion

        #region public constructors

        /// <summary>
        /// Sets each option default from what the context allows, then opens a database connection
        /// to read the current employee's combined permissions at the root location and, for a
        /// device, its location type and serial number. Device data, device log and device config
        /// log options appear only with a device id. The device Windows event log and database
        /// options have no visibility flag of their own and default to on whenever the device log
        /// option is shown. Ends in input mode.
        /// </summary>
        public DiagnosticsOverlayVM(
            IDisplayManagerInfo info,
            int? deviceLocationId = null) : base(string.Empty, info)
        {
            mInfo = info;
            mDeviceLocationId = deviceLocationId;
            mDeviceFileTransferQueue = new Queue<WcfFileTransferRequest>();

            StartDate = DateTime.Today.Date;
            EndDate = DateTime.Today.Date;
            IncludeLocalLog = true;
            // Only the admin client shows the admin-client log option, but IncludeLocalLog
            // defaults to on for every GUI type.
            ShowIncludeAdminClientLog = (info.GuiType == GuiTypes.AdminClient);
            ShowIncludeDeviceData = deviceLocationId.HasValue;
            ShowIncludeDeviceLog = deviceLocationId.HasValue;
            ShowIncludeDeviceConfigLog = deviceLocationId.HasValue;
            IncludeDeviceData = ShowIncludeDeviceData;
            IncludeDeviceLog = ShowIncludeDeviceLog;
            IncludeDeviceWindowsEventLogs = ShowIncludeDeviceLog;
            IncludeDeviceDatabase = ShowIncludeDeviceLog;
            IncludeDeviceConfigLog = ShowIncludeDeviceConfigLog;
            HasServiceConnection = (info.ServiceInterface != null);

            using (var conn = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                var profile = new ToolControlDatabase.Update.ProfileDb(conn);
                var employeePermissions = profile.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID);
                // The permission set is indexed by the enum's integer value; the option also needs
                // a service interface, so without one it is both hidden and off.
                ShowIncludeServiceLog = employeePermissions[(int)Permissions.DownloadServiceLog] && HasServiceConnection;
                IncludeServiceLog = ShowIncludeServiceLog;

                if (mDeviceLocationId.HasValue)
                {
                    // Both lookups use the device's inventory location id; the results are used
                    // only when device data is collected.
                    mDeviceLocationType = new WcfLocationGetter(conn).GetByPrimaryKey(mDeviceLocationId.Value).LocationType;
                    mDeviceSerialNumber = new WcfDeviceGetter(conn).GetByInventoryLocationId(mDeviceLocationId.Value).SerialNumber;
                }
            }

            StartCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticsOverlayVM_StartCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    StartExecute();
                },
            };

            SuccessOkCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticsOverlayVM_SuccessOkCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    SuccessOkCommandExecute();
                },
            };

            // Only device runs wait for asynchronous transfers, so only they subscribe; Finish
            // removes the same handler under the same condition.
            if (mDeviceLocationId.HasValue)
                mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Subscribe(OnFileTransferComplete, true);

            // Starts in input mode with the cancel flag cleared.
            InputMode();
        }
        #endregion
        #region public properties

        /// <summary>
        /// Progress log
        /// </summary>
        public string ProgressLog
        {
            // Returns the whole accumulated text, not only the latest entry.
            get { return mProgressLog.ToString(); }
            private set
            {
                // Assigning appends rather than replaces: setting a value adds a new line prefixed
                // with " -- " below the earlier ones, and the change notification makes the view
                // reread the full log.
                mProgressLog.AppendLine(" -- " + value);
                OnPropertyChanged("ProgressLog");
            }
        }

        /// <summary>
        /// Path of the destination zip file
        /// </summary>
        public string DestinationFilePath { get; private set; }

        /// <summary>
        /// Shows the input UI controls
        /// </summary>
        public bool ShowInputControls
        {
            get { return mShowInputControls; }
            private set
            {
                if (value != mShowInputControls)
                {
                    mShowInputControls = value;
                    OnPropertyChanged("ShowInputControls");
                }
            }
        }

        /// <summary>
        /// Shows only the input controls. Passing true leaves mCancelled set; the failure path does
        /// this so later transfer events are not queued for a run that has ended.
        /// </summary>
        private void InputMode(bool cancelled = false)
        {
            ShowInputControls = true;
            ShowProgressLog = false;
            ShowSuccess = false;
            mCancelled = cancelled;
        }

        /// <summary>
        /// Shows the progress log
        /// </summary>
        public bool ShowProgressLog
        {
            get { return mShowProgressLog; }
            private set
            {
                if (value != mShowProgressLog)
                {
                    mShowProgressLog = value;
                    OnPropertyChanged("ShowProgressLog");
                }
            }
        }

        /// <summary>
        /// Resets state for a new run: clears the cancel flag, the log text and all four stored
        /// request updates, so a background thread for this run waits only for requests made after
        /// this point.
        /// </summary>
        private void ProgressMode()
        {
            ShowInputControls = false;
            ShowProgressLog = true;
            ShowSuccess = false;
            mCancelled = false;
            mProgressLog.Clear();
            mDeviceFilesRequest = null;
            mDeviceDbRequest = null;
            mDeviceWindowsEventLogRequest = null;
            mDeviceConfigLogRequest = null;
        }

        /// <summary>
        /// Shows the success UI controls
        /// </summary>
        public bool ShowSuccess
        {
            get { return mShowSuccess; }
            private set
            {
                if (value != mShowSuccess)
                {
                    mShowSuccess = value;
                    OnPropertyChanged("ShowSuccess");
                }
            }
        }

        /// <summary>
        /// Hides input and progress and shows the success controls; the cancel flag and request
        /// fields are left unchanged.
        /// </summary>
        private void SuccessMode()
        {
            ShowInputControls = false;
            ShowProgressLog = false;
            ShowSuccess = true;
        }

        /// <summary>
        /// Fixed in the constructor from the device id, GUI type, permission and service interface;
        /// they never change afterwards.
        /// </summary>
        public bool ShowIncludeDeviceLog { get; }
        public bool ShowIncludeDeviceConfigLog { get; }
        public bool ShowIncludeDeviceData { get; }
        public bool ShowIncludeAdminClientLog { get; }
        public bool ShowIncludeServiceLog { get; }
        public bool HasServiceConnection { get; }

        #endregion public properties

        /// <summary>
        /// Only the calendar date is used when the download range is built; any time part is
        /// dropped.
        /// </summary>
        public DateTime StartDate
        {
            get { return mStartDate; }
            set
            {
                mStartDate = value;
                OnPropertyChanged("StartDate");
            }
        }

        public DateTime EndDate
        {
            get { return mEndDate; }
            set
            {
                mEndDate = value;
                OnPropertyChanged("EndDate");
            }
        }

        public bool IncludeServiceLog
        {
            get { return mIncludeServiceLog; }
            set
            {
                mIncludeServiceLog = value;
                OnPropertyChanged("IncludeServiceLog");
            }
        }

        public bool IncludeLocalLog
        {
            get { return mIncludeLocalLog; }
            set
            {
                mIncludeLocalLog = value;
                OnPropertyChanged("IncludeLocalLog");
            }
        }

        /// <summary>
        /// The device log, config log, database and Windows event log options lead to asynchronous
        /// transfers finished on the background thread, while device data, service log and local
        /// log options are written into the zip directly by the start task.
        /// </summary>
        public bool IncludeDeviceLog
        {
            get { return mIncludeDeviceLog; }
            set
            {
                mIncludeDeviceLog = value;
                OnPropertyChanged("IncludeDeviceLog");
            }
        }

        public bool IncludeDeviceConfigLog
        {
            get { return mIncludeDeviceConfigLog; }
            set
            {
                mIncludeDeviceConfigLog = value;
                OnPropertyChanged("IncludeDeviceConfigLog");
            }
        }

        public bool IncludeDeviceData
        {
            get { return mIncludeDeviceData; }
            set
            {
                mIncludeDeviceData = value;
                OnPropertyChanged("IncludeDeviceData");
            }
        }

        public bool IncludeDeviceWindowsEventLogs
        {
            get { return mIncludeDeviceWindowsEventLogs; }
            set
            {
                mIncludeDeviceWindowsEventLogs = value;
                OnPropertyChanged("IncludeDeviceWindowsEventLogs");
            }
        }

        public bool IncludeDeviceDatabase
        {
            get { return mIncludeDeviceDatabase; }
            set
            {
                mIncludeDeviceDatabase = value;
                OnPropertyChanged("IncludeDeviceDatabase");
            }
        }

        #region public commands

        /// <summary>
        /// ICommand to execute start diagnostics command
        /// </summary>
        public ICommand StartCommand { get; }

        /// <summary>
        /// Refuses to start when all seven include options are off and shows a prompt instead.
        /// Otherwise it opens the file picker with a default name that embeds the start and end
        /// dates as yyyyMMdd, start first. The picker calls OnDestinationFileSelected with the
        /// chosen path, or with null when the user backs out.
        /// </summary>
        private void StartExecute()
        {
            if (!IncludeServiceLog && !IncludeDeviceLog && !IncludeDeviceData && !IncludeLocalLog && !IncludeDeviceWindowsEventLogs && !IncludeDeviceDatabase && !IncludeDeviceConfigLog)
            {
                Log.Write("No options selected for download");
                new MessageOverlayVM(GUIStrings.SelectOptionPrompt, mInfo).Launch();
                return;
            }
            new FilePickerOverlayVM($"{GUIStrings.Select}: {GUIStrings.Destination}", FilePickerTypes.Diagnostics, false, OnDestinationFileSelected, mInfo, $"ToolControlSystemLogs.{ mStartDate:yyyyMMdd}.{mEndDate:yyyyMMdd}.zip").Launch();
        }

        /// <summary>
        /// Builds the list of device files fetched directly for a device type. A UE20 gets its boot
        /// config log and config log plus five file kinds for each index 1 to 14, so 2 + 14 × 5 =
        /// 72 requests; tool towers, work cells and tracked tools get only the config log, and
        /// laser tools only their UE config log. Undefined, room and Hrt locations throw
        /// NotSupportedException and any other type throws NotImplementedException, so a new
        /// location type must be added here before its data can be collected.
        /// </summary>
        public static List<WcfFileTransferRequest> GetDeviceDataList(LocationTypes locationType, string deviceSerialNumber)
        {
            var retVal = new List<WcfFileTransferRequest>();
            switch (locationType)
            {
                case LocationTypes.UE20:
                    retVal.Add(new WcfFileTransferRequest { Type = FileTypes.DeviceBootConfigLog, SerialNumber = deviceSerialNumber });
                    retVal.Add(new WcfFileTransferRequest { Type = FileTypes.DeviceConfigLog, SerialNumber = deviceSerialNumber });

                    for (var nn = 1; nn <= 14; ++nn)
                    {
                        retVal.Add(new WcfFileTransferRequest { Type = FileTypes.ProgramTransactionRecord, TypeIndex = nn, SerialNumber = deviceSerialNumber });
                        retVal.Add(new WcfFileTransferRequest { Type = FileTypes.LedgerRadixFile, TypeIndex = nn, SerialNumber = deviceSerialNumber });
                        retVal.Add(new WcfFileTransferRequest { Type = FileTypes.LedgerToolFile, TypeIndex = nn, SerialNumber = deviceSerialNumber });
                        retVal.Add(new WcfFileTransferRequest { Type = FileTypes.LedgerRetrieveFile, TypeIndex = nn, SerialNumber = deviceSerialNumber });
                        retVal.Add(new WcfFileTransferRequest { Type = FileTypes.Issue, TypeIndex = nn, SerialNumber = deviceSerialNumber });
                    }
                    break;

                case LocationTypes.ToolTower:
                    retVal.Add(new WcfFileTransferRequest { Type = FileTypes.DeviceConfigLog, SerialNumber = deviceSerialNumber });
                    break;

                case LocationTypes.WorkCell:
                    retVal.Add(new WcfFileTransferRequest { Type = FileTypes.DeviceConfigLog, SerialNumber = deviceSerialNumber });
                    break;

                case LocationTypes.LaserTool:
                    retVal.Add(new WcfFileTransferRequest { Type = FileTypes.DeviceConfigUeLog, SerialNumber = deviceSerialNumber });
                    break;

                case LocationTypes.TrackedTool:
                    retVal.Add(new WcfFileTransferRequest { Type = FileTypes.DeviceConfigLog, SerialNumber = deviceSerialNumber });
                    break;

                case LocationTypes.Undefined:
                case LocationTypes.Room:
                case LocationTypes.Hrt:
                    throw new NotSupportedException(locationType.ToString());

                default:
                    throw new NotImplementedException(locationType.ToString());
            }
            return retVal;
        }

        #endregion public commands
        #region private event handlers

        /// <summary>
        /// Runs the collection on a background task. A null path ends the task at once with nothing
        /// changed. Otherwise it switches to progress mode, replaces any existing file, checks the
        /// streaming connection and works through the selected options in a fixed order, checking
        /// for cancellation between steps. Files that are available at once are written straight
        /// into the zip. Device items that need an upload from the device are only requested here
        /// and are collected by BackgroundDeviceFileTransfer, which then takes over the open
        /// archive.
        /// </summary>
        private void OnDestinationFileSelected(string filePath)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DiagnosticsOverlayVM_OnDestinationFileSelected,
                mInfo,
                () =>
                {
                    if (filePath == null)
                    {
                        Log.Write("User cancelled");
                        return;
                    }

                    // Set before any work so log lines and the success message can name the file.
                    DestinationFilePath = filePath;

                    ProgressMode();

                    ZipArchive zipDestinationFile = null;

                    try
                    {
                        ProgressLog = GUIStrings.Diagnostics + ": " + GUIStrings.Start;

                        // Delete destination if it already exists.
                        if (File.Exists(filePath))
                        {
                            Log.Write("Deleting existing file " + filePath);
                            ProgressLog = GUIStrings.FileExists + ": " + GUIStrings.Deleting + " (" + DestinationFilePath + ")";
                            File.Delete(filePath);
                        }

                        // Device requests and the service log both go through the streaming
                        // interface, so a run needing either fails early with a no-connection
                        // condition; a local-log-only run without a device does not need it.
                        if ((mDeviceLocationId.HasValue || IncludeServiceLog) && mInfo.StreamInterface == null) // client streaming connection
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.NoServiceConnection, ConditionLocations.DiagnosticsOverlayVM_OnDestinationFileSelected, GUIStrings.ServiceConnectionRequired));

                        ProgressLog = GUIStrings.ServiceConnection + ": " + GUIStrings.Verified;

                        // Convert data range.
                        var startDateUtc = this.mStartDate.Date.ToUniversalTime();
                        // Start is local midnight of the start date; end is local midnight of the
                        // day after the end date, so the end date is covered in full. With start
                        // and end on the same day the window is exactly 24 hours, expressed in
                        // UTC.
                        var endDateUtc = this.mEndDate.Date.ToUniversalTime().AddDays(1);

                        // Create destination zip file.
                        zipDestinationFile = ZipFile.Open(filePath, ZipArchiveMode.Update);

                        // The old file was deleted above, so Update mode creates a fresh archive.
                        // From here each exit path shown disposes it, which writes the zip
                        // directory and releases the file.
                        if (CheckCancelled()) return;

                        // Request device logs.
                        if (mDeviceLocationId.HasValue && IncludeDeviceLog)
                        {
                            Log.Write($"Requesting device logs ({mStartDate.ToShortDateString()} - {mEndDate.ToShortDateString()}) for {filePath}");

                            var deviceFilesRequest = new FileTransferGuiRequester(new WcfFileTransferRequest
                            {
                                Type = FileTypes.Log,
                                StartTime = startDateUtc,
                                EndTime = endDateUtc
                            }, mDeviceLocationId.Value);
                            // Execute only sends the request. The returned Update record is kept
                            // so the background thread can recognise matching uploads by serial
                            // number and exact start and end times.
                            deviceFilesRequest.Execute(mInfo);
                            mDeviceFilesRequest = deviceFilesRequest.Update;
                            ProgressLog = $"{GUIStrings.DeviceLogs}: {GUIStrings.Requested} ({mDeviceFilesRequest.SerialNumber})";
                        }

                        if (CheckCancelled()) return;

                        // Add service logs.
                        if (IncludeServiceLog)
                        {
                            Log.Write($"Adding service log ({mStartDate.ToShortDateString()} - {mEndDate.ToShortDateString()}) to {filePath}");

                            ProgressLog = $"{GUIStrings.ServiceLogs}: {GUIStrings.Downloading}";

                            // The service log is read synchronously. It goes in through
                            // AddZippedStreamToZipFile, as do all device uploads, while device
                            // data files use AddRawStreamToZipFile.
                            var serviceLog = new ServiceLogGetter(mInfo.StreamInterface, startDateUtc, endDateUtc).TheStream;
                            StreamSaving.AddZippedStreamToZipFile(zipDestinationFile, serviceLog);
                        }

                        if (CheckCancelled()) return;

                        // Grab device files.
                        if (mDeviceLocationId.HasValue && IncludeDeviceData)
                        {
                            ProgressLog = $"{GUIStrings.Device} {GUIStrings.Data}: {GUIStrings.Downloading}";

                            // Fetched one file at a time on this task; for a UE20 that is 72
                            // calls, with a cancellation check before each.
                            var deviceDataList = GetDeviceDataList(mDeviceLocationType, mDeviceSerialNumber);

                            foreach (var file in deviceDataList)
                            {
                                if (CheckCancelled())
                                    return;

                                // A ToolControlException for one file is only logged, so one
                                // missing or failing file does not stop the rest of the list or
                                // the run.
                                try
                                {
                                    TryServiceOp_Exception(mInfo, ConditionLocations.DiagnosticsOverlayVM_StartCommandExecute_FileStreamGetter, () =>
                                    {
                                        var fileTypesLocator = new FileTypesLocator(file);
                                        Log.Write($"Adding device data file {fileTypesLocator.FullPath} to {filePath}");
                                        // The zip entry path comes from FileTypesLocator for the
                                        // request, and the same path is echoed into the progress
                                        // log.
                                        StreamSaving.AddRawStreamToZipFile(zipDestinationFile, fileTypesLocator.FullPath, new ServiceStreamGetter(mInfo.StreamInterface, file).TheStream);
                                        ProgressLog = $"{fileTypesLocator.FullPath}: {GUIStrings.Complete}";
                                    }, true);
                                }
                                catch (ToolControlException ex)
                                {
                                    // Transferred file did not exist.
                                    if (ex.Condition.Condition == ConditionCodes.FileDoesNotExist)
                                        Log.Write("File does not exist");
                                    else
                                        Log.Write(ex.Condition.DevInfo());
                                }
                            }
                        }

                        if (CheckCancelled()) return;

                        if (mDeviceLocationId.HasValue && IncludeDeviceWindowsEventLogs)
                        {
                            Log.Write($"Requesting device windows event logs for {filePath}");
                            // A single request object is reused, with only TypeIndex changed, to
                            // send one request per WindowsEventLogTypes value. The field keeps the
                            // update of the last one sent, and the background thread uses it only
                            // for its serial number.
                            var wineReq = new WcfFileTransferRequest { Type = FileTypes.WindowsEventsLog };
                            foreach (WindowsEventLogTypes logType in Enum.GetValues(typeof(WindowsEventLogTypes)))
                            {
                                wineReq.TypeIndex = (int)logType;

                                var deviceLogRequest = new FileTransferGuiRequester(wineReq, mDeviceLocationId.Value);
                                deviceLogRequest.Execute(mInfo);
                                mDeviceWindowsEventLogRequest = deviceLogRequest.Update;
                                ProgressLog = $"{GUIStrings.WindowsEventLogs} {logType}: {GUIStrings.Requested} ({mDeviceWindowsEventLogRequest.SerialNumber})";
                            }
                        }

                        if (CheckCancelled()) return;

                        if (mDeviceLocationId.HasValue && IncludeDeviceDatabase)
                        {
                            Log.Write($"Requesting device database for {filePath}");
                            // The backup is requested under the name "Device"; the background
                            // thread accepts the first UploadedDeviceDb record carrying the same
                            // serial number.
                            var deviceDbRequester = new FileTransferGuiRequester(new WcfFileTransferRequest
                            {
                                Type = FileTypes.DatabaseBackup,
                                FileName = "Device"
                            }, mDeviceLocationId.Value);
                            deviceDbRequester.Execute(mInfo);
                            mDeviceDbRequest = deviceDbRequester.Update;
                            ProgressLog = $"{GUIStrings.Database}: {GUIStrings.Requested} ({mDeviceDbRequest.SerialNumber})";
                        }

                        if (CheckCancelled()) return;

                        if (mDeviceLocationId.HasValue && IncludeDeviceConfigLog)
                        {
                            Log.Write($"Requesting device config log for {filePath}");
                            // The config log request has a fixed file name; its update is matched
                            // in the background thread by serial number only.
                            var deviceDbRequester = new FileTransferGuiRequester(new WcfFileTransferRequest
                            {
                                Type = FileTypes.DeviceConfigLog,
                                FileName = "DeviceConfig.log"
                            }, mDeviceLocationId.Value);
                            deviceDbRequester.Execute(mInfo);
                            mDeviceConfigLogRequest = deviceDbRequester.Update;
                            ProgressLog = $"{GUIStrings.DeviceConfigLog}: {GUIStrings.Requested} ({mDeviceConfigLogRequest.SerialNumber})";
                        }

                        if (CheckCancelled()) return;

                        // Add local custom admin/client log(s).
                        if (IncludeLocalLog)
                        {
                            Log.Write($"Adding local logs ({mStartDate.ToShortDateString()} - {mEndDate.ToShortDateString()}) to {filePath}");

                            // The progress line is written only for the admin client, but local
                            // logs in the range are added for every GUI type.
                            if (mInfo.GuiType == GuiTypes.AdminClient)
                                ProgressLog = $"{GUIStrings.AdminClientLogs}: {GUIStrings.Adding}";

                            // Local logs are selected with the same UTC range used for the service
                            // and device log requests.
                            StreamSaving.AddFilesToZipFile(zipDestinationFile, Log.GetRangeOfLogs(startDateUtc, endDateUtc));
                        }

                        // If there's a device file transfer outstanding
                        // start a background thread to handle it.
                        if (mDeviceLocationId.HasValue && (IncludeDeviceLog || IncludeDeviceConfigLog || IncludeDeviceDatabase || IncludeDeviceWindowsEventLogs))
                        {
                            // The condition matches exactly the four options that create
                            // asynchronous requests, so the thread starts only when at least one
                            // stored request update is set. The zip is handed over open and is not
                            // closed on this path. The thread is a background thread, so it does
                            // not keep the process alive.
                            Log.Write($"Starting background device files download process for {filePath}");
                            new System.Threading.Thread(() =>
                            {
                                BackgroundDeviceFileTransfer(zipDestinationFile);
                            })
                            { IsBackground = true, Name = "FileTransferBackgroundThread" }.Start();
                        }
                        else
                        {
                            // With nothing outstanding the archive is already complete, so it is
                            // closed before success mode is shown.
                            CloseZipFile();
                            Success();
                        }

                        // Closes the zip file if the process was cancelled.
                        bool CheckCancelled()
                        {
                            // Checked only between steps, not inside a running download. When the
                            // flag is set the zip is closed and the caller returns without
                            // changing the display mode, because the cancel that set it has
                            // already called Finish.
                            if (mCancelled)
                            {
                                CloseZipFile();
                                return true;
                            }

                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        // On any failure the zip is closed and the input controls return with the
                        // cancel flag set, so a transfer event arriving later is not queued. The
                        // exception is rethrown for the display handler to report.
                        CloseZipFile();
                        InputMode(true);
                        throw;
                    }

                    void CloseZipFile()
                    {
                        // Disposing writes the archive's central directory in Update mode; any
                        // error from it is swallowed so it cannot replace the exception or
                        // cancellation that led here.
                        try
                        {
                            Log.Write("Disposing open zip");
                            zipDestinationFile?.Dispose();
                            Log.Write("Dispose open zip complete");
                        }
                        catch
                        { }
                    }
                }, null);
        }

        /// <summary>
        /// Handles transfer update events for any request, not only this overlay's. While a run is
        /// live it queues every received record under the lock and pulses the background thread.
        /// After a cancel it queues nothing and only pulses, so a waiting thread wakes, sees the
        /// flag and exits. Records that arrive before the background thread starts stay queued and
        /// are not lost.
        /// </summary>
        private void OnFileTransferComplete(WcfFileTransferRequest[] requests)
        {
            if (mCancelled)
            {
                Log.Write("Received event in cancelled transfer " + DestinationFilePath);
                lock (mLockObject)
                    System.Threading.Monitor.Pulse(mLockObject);
            }
            else
            {
                lock (mLockObject)
                {
                    foreach (var request in requests)
                        mDeviceFileTransferQueue.Enqueue(request);
                    System.Threading.Monitor.Pulse(mLockObject);
                }
            }
        }

        /// <summary>
        /// Runs on its own thread and owns the open zip until it ends. It waits on the lock until
        /// the queue has a record or the run is cancelled, takes one record at a time and adds it
        /// only if it matches one of this run's requests. Downloads happen outside the lock, so the
        /// event handler is not blocked meanwhile. Once every awaited request has completed it
        /// closes the zip and shows success.
        /// </summary>
        private void BackgroundDeviceFileTransfer(ZipArchive zipDestinationFile)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DiagnosticsOverlayVM_BackgroundDeviceFileTransfer, mInfo,
                () =>
                {
                    // Flags for each outstanding request
                    // we still wait to complete.
                    var waitForDeviceLogs = mDeviceFilesRequest != null;
                    var waitForWindowsEventLogs = mDeviceWindowsEventLogRequest != null;
                    var waitForDeviceDb = mDeviceDbRequest != null;
                    var waitForDeviceConfigLog = mDeviceConfigLogRequest != null;

                    // Windows event log types not received yet.
                    var allWindowsEventLogTypes = Enum.GetValues(typeof(WindowsEventLogTypes)).Cast<WindowsEventLogTypes>().ToList();

                    // The Windows event log list starts with every enum value and shrinks as each
                    // type arrives; that wait ends when it is empty.
                    try
                    {
                        // While any request is outstanding,
                        // wait until we get transferred files.
                        while (waitForDeviceLogs || waitForWindowsEventLogs || waitForDeviceDb || waitForDeviceConfigLog)
                        {
                            WcfFileTransferRequest fileReceived;

                            lock (mLockObject)
                            {
                                // The condition is rechecked after each wake, so a pulse from an
                                // unrelated event is harmless. A cancel sets the flag first and
                                // then pulses while holding this lock, so the thread cannot miss
                                // it between the check and Wait.
                                while ((mDeviceFileTransferQueue.Count == 0) && !mCancelled)
                                    System.Threading.Monitor.Wait(mLockObject);

                                // If cancelled, end the process.
                                if (mCancelled)
                                {
                                    Log.Write("Exiting background worker for " + DestinationFilePath);
                                    CloseZipFile();
                                    return;
                                }

                                // The record is taken while the lock is still held; everything
                                // after works on this local copy outside the lock.
                                fileReceived = mDeviceFileTransferQueue.Dequeue();
                            }
                            switch (fileReceived.Type)
                            {
                                // A device log upload is accepted only when serial number, start
                                // time and end time all equal this run's request, so uploads for
                                // requests with another device or range are skipped.
                                case FileTypes.UploadedDeviceLog:
                                    // Only handle the log transfer we requested.
                                    if (mDeviceFilesRequest != null && string.Equals(mDeviceFilesRequest.SerialNumber, fileReceived.SerialNumber) && mDeviceFilesRequest.EndTime == fileReceived.EndTime && mDeviceFilesRequest.StartTime == fileReceived.StartTime)
                                    {
                                        Log.Write($"Adding transferred log (#{fileReceived.TypeIndex}) to {DestinationFilePath}");
                                        ProgressLog = $"{GUIStrings.DeviceLogs}: {GUIStrings.Downloading} ({fileReceived.FileName})";
                                        StreamSaving.AddZippedStreamToZipFile(zipDestinationFile, new ServiceStreamGetter(mInfo.StreamInterface, fileReceived).TheStream);

                                        // Logs can arrive as several records; the one with
                                        // TypeIndex 0 ends the wait. Matching records arriving
                                        // after it are still added, since this case does not check
                                        // the wait flag.
                                        if (fileReceived.TypeIndex == 0)
                                        {
                                            waitForDeviceLogs = false;
                                        }
                                    }
                                    break;

                                case FileTypes.UploadedDeviceDb:
                                    // Only the first database upload with the right serial number
                                    // is taken; once the flag clears, later ones are ignored.
                                    if (waitForDeviceDb && string.Equals(mDeviceDbRequest.SerialNumber, fileReceived.SerialNumber))
                                    {
                                        Log.Write($"Adding transferred device database to {DestinationFilePath}");
                                        ProgressLog = $"{GUIStrings.Device} {GUIStrings.Database}: {GUIStrings.Downloading} ({fileReceived.FileName})";
                                        StreamSaving.AddZippedStreamToZipFile(zipDestinationFile, new ServiceStreamGetter(mInfo.StreamInterface, fileReceived).TheStream);
                                        // Once we've received our device database file we are done.
                                        waitForDeviceDb = false;
                                    }
                                    break;

                                case FileTypes.UploadedDeviceConfigLog:
                                    // Same single-upload rule as the database, matched by serial
                                    // number only.
                                    if (waitForDeviceConfigLog && string.Equals(mDeviceConfigLogRequest.SerialNumber, fileReceived.SerialNumber))
                                    {
                                        Log.Write($"Adding transferred device config log to {DestinationFilePath}");
                                        ProgressLog = $"{GUIStrings.DeviceConfigLog}: {GUIStrings.Downloading}";
                                        StreamSaving.AddZippedStreamToZipFile(zipDestinationFile, new ServiceStreamGetter(mInfo.StreamInterface, fileReceived).TheStream);
                                        // Once we've received our device config log we are done.
                                        waitForDeviceConfigLog = false;
                                    }
                                    break;

                                case FileTypes.UploadedWindowsEventLog:
                                    if (waitForWindowsEventLogs && string.Equals(mDeviceWindowsEventLogRequest.SerialNumber, fileReceived.SerialNumber))
                                    {
                                        // The upload's type index is read back as a Windows event
                                        // log type and removed from the remaining list. A repeat
                                        // of a type already received is still written to the zip
                                        // but does not change the count. Once every type has
                                        // arrived, the list is empty and the Windows wait ends.
                                        WindowsEventLogTypes type = (WindowsEventLogTypes)fileReceived.TypeIndex;
                                        Log.Write($"Adding transferred device windows event log to {DestinationFilePath}");
                                        ProgressLog = $"{GUIStrings.Device} {GUIStrings.WindowsEventLogs}: {GUIStrings.Downloading} ({type})";
                                        StreamSaving.AddZippedStreamToZipFile(zipDestinationFile, new ServiceStreamGetter(mInfo.StreamInterface, fileReceived).TheStream);
                                        allWindowsEventLogTypes.Remove(type);
                                        if (allWindowsEventLogTypes.Count == 0)
                                            waitForWindowsEventLogs = false;
                                    }
                                    break;

                                default:
                                    // Any other file type is logged at debug level and dropped.
                                    Log.Write(Log.Type.DEBUG, $"Ignoring unhandled FileTransferRequest, probably from another admin: {fileReceived.LogInfo()}");
                                    break;
                            }
                        }

                        // Reached only after every wait flag has cleared, so the archive is
                        // complete when it is closed and success is shown.
                        CloseZipFile();

                        Success();
                    }
                    catch (Exception exception)
                    {
                        // The zip is closed on any failure. An error after a cancel is only
                        // logged, while any other error is rethrown to the display handler.
                        CloseZipFile();
                        if (mCancelled)
                            Log.Write($"Error from cancelled process: {exception}");
                        else
                            throw;
                    }

                    void CloseZipFile()
                    {
                        try
                        {
                            Log.Write("Disposing open zip");
                            zipDestinationFile?.Dispose();
                            Log.Write("Dispose open zip complete");
                        }
                        catch
                        { }
                    }
                }, (Action)null);
        }

        /// <summary>
        /// Logs the finished file path, adds the success line to the progress log and switches to
        /// success mode, where SuccessOkCommand closes the overlay.
        /// </summary>
        private void Success()
        {
            Log.Write("SUCCESS: " + DestinationFilePath);
            ProgressLog = GUIStrings.Success ?? "";
            SuccessMode();
        }

        #endregion private event handlers
        #region private UI commands

        public ICommand SuccessOkCommand { get; }

        /// <summary>
        /// The OK button after success closes the overlay through Finish, without going through the
        /// cancel path.
        /// </summary>
        private void SuccessOkCommandExecute()
        {
            Finish();
        }

        /// <summary>
        /// The base class's finish action is routed through cancel, so closing the overlay during a
        /// run always sets the cancel flag.
        /// </summary>
        protected override void FinishCommandExecute() => CancelCommandExecute();

        /// <summary>
        /// Sets the flag before pulsing under the lock, so a background thread waiting for
        /// transfers wakes, closes the zip and exits. The start task notices the flag at its next
        /// cancellation check. The cancel message is shown even when no run is active.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            mCancelled = true;
            ProgressLog = GUIStrings.Cancelled ?? "";
            new MessageOverlayVM(GUIStrings.Cancelled ?? "", mInfo).Launch();
            lock (mLockObject)
                System.Threading.Monitor.Pulse(mLockObject);
            Finish();
        }


        /// <summary>
        /// Removes the transfer event handler for device overlays, matching the constructor's
        /// subscription, then reports the overlay as finished. Both the success and cancel paths
        /// end here.
        /// </summary>
        private void Finish()
        {
            if (mDeviceLocationId.HasValue)
                mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Unsubscribe(OnFileTransferComplete);

            OnFinished();
        }

        #endregion private UI commands
    }
}
