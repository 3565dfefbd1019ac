/*
 * Base view model for a tool-state report tab. It builds a report request for the current
 * location, culture and time zone, then rebuilds and downloads the report through a Throttler
 * whose action blocks until a ReportDataDownloadVM calls back with rows or null. Rebuild requests
 * set a flag under mRequestRefreshLock, and the throttled action reads and clears that flag, so
 * several requests collapse into one remake. Derived classes supply the filter nodes through
 * GetFilterNodes and PresetFilters, and a change to any of those nodes requests an immediate
 * refresh. A null result sets Canceled, which blocks automatic refreshes until the user refreshes
 * or a service connection failure is reported.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Reports.Tool_State;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlGUI.Reports.ToolState
{
    public abstract class AbstractToolStatesVM : NotifyPropertyChangedBase, IAdminTabItem, IDisposable
    {
        #region fields

        private readonly ReportTypes mReportType;
        private bool mCanceled;

        #endregion fields

        #region Canceled

        /// <summary>
        /// True after a download returned no data; while it holds and no service connection failure
        /// was reported, RequestRefresh ignores requests that don't set clearUserCancel.
        /// </summary>
        public bool Canceled
        {
            get { return mCanceled; }
            set
            {
                mCanceled = value;
                OnPropertyChanged(nameof(Canceled));
            }
        }

        #endregion Canceled

        #region constructors

        protected AbstractToolStatesVM(IDisplayManagerInfo info, ReportTypes reportType)
        {
            DataGridData = new ReportDataGridVM(info);
            mReportType = reportType;
            mInfo = info;
            // The culture name, local time zone id and location are captured here; RemakeReport
            // refreshes the location id and each download sets ReportXmlString.
            mRequest = new WcfReportRequestData(mReportType, mInfo.DbConnectionString, System.Threading.Thread.CurrentThread.CurrentCulture.Name, TimeZoneInfo.Local.Id, mInfo.CurrentLocation.Id, null, 0, true);

            ClearAllFiltersCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportToolStates_ClearFilters, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => IsFilteredButton,
                ExecuteDelegate = x => {
                    ClearFilters();
                }
            };

            RefreshCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportToolStates_Refresh, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => UserRequestedRefresh()
            };

            ExportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportToolStates_Export, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ExportCommandExecute()
            };

            // RequestReportRebuild is handed to the selector manager as its callback for
            // triggering rebuilds.
            CustomReportsSelectorManager = new CustomReportsSelectorManager(mInfo, mReportType, RequestReportRebuild, false);

            // The first build starts in the background; IsSelected is still false by default, so
            // the throttler it creates starts with SuspendAction true unless the tab is selected
            // before then.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(RequestReportRebuild);
        }

        #endregion constructors

        #region ReportDataGridVM

        public ReportDataGridVM DataGridData { get; }

        #endregion ReportDataGridVM

        #region IDisposable

        /// <summary>
        /// Other members reach the selector manager and throttler through null-conditional access,
        /// so after disposal they skip them.
        /// </summary>
        public void Dispose()
        {
            CustomReportsSelectorManager?.Dispose();
            CustomReportsSelectorManager = null;

            RefreshThrottler?.Dispose();
            RefreshThrottler = null;

            DataGridData?.Dispose();
        }

        #endregion IDisposable

        #region CustomReportsSelectorManager

        public CustomReportsSelectorManager CustomReportsSelectorManager { get; private set; }

        /// <summary>
        /// Forwards a changed report to the selector manager; after Dispose this does nothing.
        /// </summary>
        public void OnReportUpdated(WcfReport report)
        {
            CustomReportsSelectorManager?.OnReportUpdated(report);
        }

        #endregion CustomReportsSelectorManager


        #region RefreshCommand

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Sets the remake flag under the lock so the next throttled action rebuilds the report and
        /// filter nodes before downloading, then asks for an immediate refresh that also clears a
        /// user cancel.
        /// </summary>
        public void RequestReportRebuild()
        {
            lock (mRequestRefreshLock)
            {
                mRemakeRequested = true;
            }

            RequestImmediateRefresh(true);
        }

        /// <summary>
        /// If the throttled action is already running, this only tells the active downloader to
        /// launch; otherwise it queues an immediate refresh that clears any user cancel. Both paths
        /// are handed to background tasks.
        /// </summary>
        void UserRequestedRefresh()
        {
            lock (mRequestRefreshLock)
            {
                if (mRefreshThrottler?.ActionActive ?? false)
                {
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => {
                        mReportDataDownloader?.LaunchIfNotAlready();
                    });
                }
                else
                {
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => RequestImmediateRefresh(true));
                }
            }
        }

        #endregion RefreshCommand

        #region RequestRefresh

        /// <summary>
        /// An immediate request also nudges any existing downloader and passes immediate=true to
        /// the throttler.
        /// </summary>
        public void RequestImmediateRefresh(bool clearUserCancel = false)
        {
            RequestRefresh(true, clearUserCancel);
        }

        /// <summary>
        /// This path leaves a user cancel in place, so it is ignored while Canceled holds and there
        /// is no service failure.
        /// </summary>
        public void RequestRefresh()
        {
            RequestRefresh(false, false);
        }

        #endregion RequestRefresh

        #region RefreshThrottler

        /// <summary>
        /// Guards mRemakeRequested, mImmediateRefreshPending and throttler creation across the UI
        /// thread, background tasks and the throttled action.
        /// </summary>
        object mRequestRefreshLock = new object();

        Throttler mRefreshThrottler;

        public Throttler RefreshThrottler
        {
            get {
                return mRefreshThrottler; 
            }
            set { 
                mRefreshThrottler = value;
                OnPropertyChanged(nameof(RefreshThrottler));
            }
        }

        /// <summary>
        /// Creates the throttler on first use and forwards every request that gets past the cancel
        /// check. The throttled action clears the remake flag, rebuilds if needed, checks
        /// permission, then blocks on a ManualResetEvent until the downloader's callback delivers
        /// rows and the failure flag.
        /// </summary>
        void RequestRefresh(bool immediate, bool clearUserCancel)
        {
            lock (mRequestRefreshLock)
            {
                // Example: after a cancel, a filter change passes clearUserCancel true and goes
                // ahead, while RequestRefresh() passes false and returns here unless
                // ServiceConnectionFailure is set.
                if (Canceled && !ServiceConnectionFailure && !clearUserCancel)
                {
                    return; //If user has canceled download and it wasn't caused by service connection error, don't attempt to retrieve data unless user refresh request (indicated by clearUserCancel)
                }

                if (immediate)
                {
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => {
                        mReportDataDownloader?.LaunchIfNotAlready();
                    });
                    // If the downloader does not exist yet, the launch above does nothing, so this
                    // flag makes the action launch it after Execute.
                    mImmediateRefreshPending = true;
                }

                if (RefreshThrottler == null)
                {
                    RefreshThrottler = new Throttler(() =>
                    {
                        bool remakeRequested;
                        
                        lock (mRequestRefreshLock)
                        {
                            // The flag is read and reset together so that a rebuild request
                            // arriving while the action runs is kept for the next run.
                            remakeRequested = mRemakeRequested;
                            mRemakeRequested = false;
                        }

                        if (remakeRequested)
                        {
                            RemakeReport();
                        }

                        if (!VerifyPermission())
                        {
                            // Without Reports permission at the current location, the grid shows
                            // one message and no download is made.
                            DataGridData.CreateSingleElementDataGrid(GUIStrings.PermissionError, GUIStrings.NoToolViewPermissions);
                            return;
                        }

                        // A selected custom report sends its stored XML; with none selected this
                        // is null.
                        mRequest.ReportXmlString = CustomReportsSelectorManager?.Selector?.SelectedCustom?.Data;

                        System.Collections.Generic.List<string[]> reportData = null;
                        using (System.Threading.ManualResetEvent resetEvent = new System.Threading.ManualResetEvent(initialState: false))
                        {
                            // A null rd is handled below as a cancel or a connection failure, and
                            // scf records which one it was.
                            mReportDataDownloader = new ReportDataDownloadVM(mRequest, mInfo, (rd, scf) => { 
                                reportData = rd; 
                                ServiceConnectionFailure = scf; 
                                resetEvent.Set(); 
                            },
                            CustomReportsSelectorManager?.Selector?.SelectedCustom?.Data == null ? mCurrentReport : null);
                            mReportDataDownloader.Execute();

                            lock (mRequestRefreshLock)
                            {
                                // Covers an immediate request whose launch found no downloader
                                // yet.
                                if (mImmediateRefreshPending)
                                {
                                    mImmediateRefreshPending = false;
                                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => {
                                        mReportDataDownloader?.LaunchIfNotAlready();
                                    });
                                }
                            }

                            resetEvent.WaitOne();  //mReportDataDownloader downloads report contents, populates a structure and calls back after awaiting report data download (or quits)
                        }

                        // Cleared so that later refresh commands no longer reach the finished
                        // downloader.
                        mReportDataDownloader = null;
                        if (reportData == null)
                        {
                            Log.Write(@"Got null reportData.  " + (mServiceConnectionFailure ? @"No service connection available" : @"They must have canceled") + @".");
                            DataGridData.ClearData();
                            // Blocks later automatic refreshes unless a service connection failure
                            // was reported.
                            Canceled = true;
                        }
                        else
                        {
                            Canceled = false;
                            DataGridData.HandleReportData(reportData, mCurrentReport);
                        }
                        
                    }, 15000)
                    {
                        SuspendAction = !IsSelected  //throttle's default is to launch immediately on the first request so for speed ensure that selected report tabs are update immediately
                    };
                }

                RefreshThrottler.RequestAction(immediate);
            }
        }

        /// <summary>
        /// Opens a new connection for each check and asks the location tree whether the current
        /// employee holds Reports permission at the current location.
        /// </summary>
        private bool VerifyPermission()
        {
            using (var dbCon = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();
                return (new ToolControlDatabase.Update.LocationTreeDb(dbCon)).PermissionCheck(mInfo.CurrentEmployee.Id, mInfo.CurrentLocation.Id, Permissions.Reports);
            }
        }

        #endregion RefreshThrottler

        #region Request

        readonly IDisplayManagerInfo mInfo;
        readonly WcfReportRequestData mRequest;
        /// <summary>
        /// Set by RemakeReport; derived classes read its RootNode in GetFilterNodes, so it must
        /// exist before that call.
        /// </summary>
        protected AbstractReport mCurrentReport;
        bool mRemakeRequested;
        ReportDataDownloadVM mReportDataDownloader;
        bool mImmediateRefreshPending;

        /// <summary>
        /// Runs on the throttled action. With no custom report, it builds the standard report,
        /// takes filter nodes from the derived class, applies presets and wires each node to
        /// request an immediate refresh. With a custom report, it builds from the deserialized node
        /// tree and clears the selections of the existing filter nodes.
        /// </summary>
        private void RemakeReport()
        {
            mRequest.CurrentLocationId = mInfo.CurrentLocation.Id; //get current location
            if (CustomReportsSelectorManager?.Selector?.SelectedCustom == null)
            {
                mCurrentReport = ReportFactory.CreateReport(mRequest);

                mFilterNodes = GetFilterNodes();
                // Presets run before the refresh callbacks are attached to these new nodes.
                PresetFilters();

                mFilterNodes.ForEach(fn => fn.SetIsChangedCallback(x => RequestImmediateRefresh(true)));
                OnPropertyChanged(nameof(FilterNodes));
            }
            else
            {
                ReportTreeNode rtn = AbstractReport.DataContractDeserializeReportNodes(CustomReportsSelectorManager.Selector.SelectedCustom.Data);
                mCurrentReport = ReportFactory.CreateReport(mRequest, rtn);
                ClearFilterNodes();
            }
        }

        #endregion Request

        #region ServiceConnectionFailure

        bool mServiceConnectionFailure;

        /// <summary>
        /// Set from the download callback; it lets RequestRefresh go ahead despite Canceled, so a
        /// failed connection gets retried while a user cancel does not.
        /// </summary>
        public bool ServiceConnectionFailure
        {
            get { return mServiceConnectionFailure; }
            private set {
                if(mServiceConnectionFailure != value)
                {
                    mServiceConnectionFailure = value;
                    OnPropertyChanged(nameof(ServiceConnectionFailure));
                }
            }
        }
        #endregion ServiceConnectionFailure

        #region FilterNodes

        /// <summary>
        /// Called by RemakeReport right after mCurrentReport is built; returns the nodes of that
        /// report that are offered as filters.
        /// </summary>
        protected abstract System.Collections.Generic.List<ReportTreeNode> GetFilterNodes();

        /// <summary>
        /// Called after GetFilterNodes, so FilterNodes already holds the new nodes.
        /// </summary>
        public virtual void PresetFilters()
        {
            //This can be overridden in derived classes to preset filters automatically
        }

        System.Collections.Generic.List<ReportTreeNode> mFilterNodes;

        public ICommand ClearAllFiltersCommand { get; }

        public System.Collections.Generic.IEnumerable<ReportTreeNode> FilterNodes => mFilterNodes;
        /// <summary>
        /// Used when a custom report is selected: it deselects each filter node and clears its
        /// filter.
        /// </summary>
        private void ClearFilterNodes()
        {
            mFilterNodes?.ForEach(fn => {
                fn.FilterSelected = false;
                fn.FilterInfo.ClearFilter();
            });
        }

        #endregion FilterNodes

        #region SaveChanges

        /// <summary>
        /// The tab has no editable state, so saving always succeeds and there is nothing to clear.
        /// </summary>
        public bool SaveChanges()
        {
            return true;
        }

        public void ClearChanges()
        {
        }

        public bool IsChanged => false;

        #endregion SaveChanges

        #region IsFiltered

        /// <summary>
        /// A hot link still enables the clear button but keeps IsFiltered false.
        /// </summary>
        public bool IsFiltered => IsFilteredButton && mHotLinkInfo == null;

        /// <summary>
        /// Checks grid filters first, then a selected custom report, then any selected filter node;
        /// before any nodes exist it is false.
        /// </summary>
        public bool IsFilteredButton
        {
            get
            {
                if (DataGridData.IsFiltered)
                {
                    return true;
                }

                if (CustomReportsSelectorManager?.Selector?.SelectedCustom != null)
                {
                    return true;
                }

                return mFilterNodes?.Any(fn => fn.FilterSelected)??false;
            }
        }

        #endregion IsFiltered

        #region ClearFilters

        public void ClearFilters()
        {
            ClearFilters(false);
        }

        /// <summary>
        /// Drops the hot link, grid filters and custom selection but leaves filter-node selections
        /// alone; a rebuild without a custom report replaces those nodes. suppressRefresh lets a
        /// caller set more state before rebuilding.
        /// </summary>
        public void ClearFilters(bool suppressRefresh)
        {
            mHotLinkInfo = null;

            DataGridData.ClearFilters();
            CustomReportsSelectorManager?.Selector?.UpdateSelectedCustom(null);
            if (!suppressRefresh)
            {
                RequestReportRebuild();
            }
        }

        #endregion ClearFilters

        #region ExecuteHotLink

        public virtual void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            //This can be overridden in derived classes to perform particular actions on hotlinks
        }

        #endregion ExecuteHotLink

        #region IsSelected

        /// <summary>
        /// Read by PresetFilters during a rebuild; cleared when the tab is deselected or filters
        /// are cleared.
        /// </summary>
        protected HotLinkNavigationInfo mHotLinkInfo;

        bool mIsSelected;

        /// <summary>
        /// Selecting the tab resumes the throttler and deselecting suspends it; if no throttler
        /// exists yet, the value is applied when one is created. No change notification is raised.
        /// </summary>
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    if (mRefreshThrottler != null)
                    {
                        mRefreshThrottler.SuspendAction = !value;
                    }
                    if (!value)
                    {
                        mHotLinkInfo = null;
                    }
                }
            }
        }
        #endregion IsSelected

        #region ExportCommand

        public ICommand ExportCommand { get; }
        void ExportCommandExecute()
        {
            // Null is passed when no custom report is selected.
            DataGridData.ExportToExcel(CustomReportsSelectorManager?.Selector?.SelectedCustom?.Name);
        }

        #endregion ExportCommand

        #region SubTabSelected

        bool mSubTabSelected;
        /// <summary>
        /// Set true by the issued-states hot link; notification fires only on an actual change.
        /// </summary>
        public bool SubTabSelected
        {
            get { return mSubTabSelected; }
            set
            {
                if (mSubTabSelected != value)
                {
                    mSubTabSelected = value;
                    OnPropertyChanged(nameof(SubTabSelected));
                }
            }
        }

        #endregion SubTabSelected
    }
}
