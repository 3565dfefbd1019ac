/*
 * Shows one tool process history record in a standard overlay: an ID card for the tool or personal
 * tool it belongs to, plus a grid of the tool events report filtered to that process.
 * LaunchInOverlay opens the overlay and then calls Activate, which runs RequestToolInfo and, only
 * when that returns true, RequestReportData. Both steps write into the same DataGridData: a
 * permission failure puts an error row there, and otherwise the downloaded report rows fill it.
 * SelectedToolDisplay and ConditionViewCondition are set only for a regular tool whose process has
 * no completion time.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolProcessInfoVM : NotifyPropertyChangedBase, IStandardOverlayContent, System.IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private ToolDisplay mSelectedToolDisplay;
        private ConditionViewTypes mConditionViewCondition;
        private AbstractIdCard mIdCard;

        /// <summary>
        /// The history record this view describes; its Id filters the report and its ToolID or
        /// PersonalToolID picks the kind of ID card.
        /// </summary>
        public WcfToolProcessHistory ToolProcessHistory { get; }

        public event System.Action UpdateInfoRequested;

        /// <summary>
        /// DataGridData is created here so that the permission check and the report callback both
        /// have a grid to write into.
        /// </summary>
        public ToolProcessInfoVM(IDisplayManagerInfo info, WcfToolProcessHistory toolProcessHistory)
        {
            mInfo = info;
            ToolProcessHistory = toolProcessHistory;
            DataGridData = new ReportDataGridVM(info);
        }

        public StandardOverlayVM LaunchInOverlay()
        {
            string overlayTitle;
            // The title follows the completion state: a record with a CompletionTime gets
            // "Process: Complete", and one without gets "Info: Tool In Process" from the localized
            // strings.
            if (ToolProcessHistory.CompletionTime != null)
            {
                overlayTitle = GUIStrings.Process + ": " + GUIStrings.Complete;
            }
            else
            {
                overlayTitle = GUIStrings.Info + ": " + GUIStrings.ToolInProcess;
            }
            StandardOverlayVM tanOverlayVM = new StandardOverlayVM(
                mInfo,
                overlayTitle,
                this);
            tanOverlayVM.Launch();
            // Activate is called after Launch, so the overlay is already open while the ID card
            // and report data are loaded.
            Activate();
            return tanOverlayVM;
        }

        public void Activate()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolProcessInfoVM_LaunchInOverlay, mInfo, () =>
            {
                // The report is requested only when the tool lookup and permission check succeed,
                // so a user without permission never downloads the process events.
                if (RequestToolInfo())
                {
                    RequestReportData();
                }
            }, null);
        }

        /// <summary>
        /// Returns false when the user lacks tool-transaction permission at the relevant location,
        /// and true once an ID card has been built.
        /// </summary>
        private bool RequestToolInfo()
        {
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                // This local function uses the connection opened below. On denial it fills the
                // grid with a single error element, shows an insufficient-permissions message
                // overlay and returns false so the caller stops.
                bool CheckPermissionAtLocation(int locationId)
                {
                    bool hasPerm = new LocationTreeDb(connection).PermissionCheck(mInfo.CurrentEmployee.Id, locationId, Permissions.ToolTransaction);
                    // no permission so return
                    if (hasPerm == false)
                    {
                        DataGridData.CreateSingleElementDataGrid(GUIStrings.Error, GUIStrings.InsufficientPermissions);
                        new MessageOverlayVM(GUIStrings.InsufficientPermissions,mInfo).Launch();
                    }
                    return hasPerm;
                }
                // The connection is opened before any call to CheckPermissionAtLocation, which
                // needs it open.
                connection.Open();
                var syncer = new DbSyncer(mInfo);
                // A record with a ToolID describes a regular tool; any other record is treated as
                // a personal tool, and PersonalToolID must then have a value.
                if (ToolProcessHistory.ToolID != null)
                {
                    var wcfToolDisplay = syncer.StreamItem<WcfToolDisplay>(ToolProcessHistory.ToolID.Value);

                    // Permission is checked against the tool's home location before IdCard is set,
                    // so nothing about the tool is shown when access is denied.
                    if (!CheckPermissionAtLocation(wcfToolDisplay.HomeLocation.Id))
                        return false;

                    ToolIdCardVM toolIdVM = new ToolIdCardVM(mInfo);
                    IdCard = toolIdVM;
                    toolIdVM.ChangeSelection(wcfToolDisplay.MasterTool, wcfToolDisplay.HomeLocationPath);
                    // Only a process that is still running gets a SelectedToolDisplay and a
                    // condition view. For completed records both keep their previous values.
                    if (ToolProcessHistory.CompletionTime == null)
                    {
                        SelectedToolDisplay = ToolDisplayFactory.CreateToolDisplay(wcfToolDisplay, new ToolDisplayCache(connection, mInfo.UserDefinedFieldCache));
                        // The condition view comes from the display's managed-out-of-box and
                        // issued returnable or non-returnable flags, with every other argument
                        // fixed at false.
                        ConditionViewCondition = ConditionViewHelper.UpdateConditionView(false, SelectedToolDisplay.IsManagedOutOfBox, SelectedToolDisplay.IsIssuedReturnable, SelectedToolDisplay.IsIssuedNonReturnable, false, false, false, false, false);
                    }
                }
                else
                {
                    // If the personal tool is not found, a placeholder with the same Id, a
                    // "Personal Tool" part number and a "Deleted" description is shown in its
                    // place.
                    var personalToolDisplay = syncer.StreamItem<WcfPersonalTool>(ToolProcessHistory.PersonalToolID.Value) ??
                                              new WcfPersonalTool {Id = ToolProcessHistory.PersonalToolID.Value, PartNumber = GUIStrings.PersonalTool, Description = GUIStrings.Deleted};

                    var person = new WcfEmployeeGetter(connection).GetByPrimaryKey(ToolProcessHistory.OriginatorID);
                    // For personal tools, the location and the permission check both come from the
                    // originator's home location rather than from a tool location.
                    var locationPath = new LocationTreeDb(connection).GetLocationPath(person.HomeLocationId, EventLog.ROOT_LOCATION_ID);

                    if (!CheckPermissionAtLocation(person.HomeLocationId))
                        return false;

                    PersonalToolIdCardVM personalTool = new PersonalToolIdCardVM(mInfo);
                    IdCard = personalTool;
                    // The card label is the location path joined to the originator's name, for
                    // example "Site/Bay" plus "/" plus the display name.
                    personalTool.ChangeSelection(personalToolDisplay, locationPath + "/" + person.DisplayName);
                }
            }

            return true;
        }


        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            set { mSelectedToolDisplay = value; OnPropertyChanged(nameof(SelectedToolDisplay)); }
        }

        public ConditionViewTypes ConditionViewCondition
        {
            get => mConditionViewCondition;
            // Unlike the other setters, this one raises PropertyChanged only when the value
            // actually changes.
            private set { if (value != mConditionViewCondition) { mConditionViewCondition = value; OnPropertyChanged(nameof(ConditionViewCondition)); } }
        }

        public AbstractIdCard IdCard
        {
            get { return mIdCard; }
            private set { mIdCard = value; OnPropertyChanged(nameof(IdCard)); }
        }

        private void RequestReportData()
        {
            // Builds a tool events report request rooted at the top location, using the current
            // thread culture and the local time zone ID.
            WcfReportRequestData wcfReportRequestData = new WcfReportRequestData(ReportTypes.ToolEventsReport, mInfo.DbConnectionString, System.Threading.Thread.CurrentThread.CurrentCulture.Name, System.TimeZoneInfo.Local.Id, EventLog.ROOT_LOCATION_ID, null, 0, true);
            AbstractReport currentReport = ReportFactory.CreateReport(wcfReportRequestData, null);
            List<ReportHeadersEnum> desiredColumns = new List<ReportHeadersEnum>
            {
                ReportHeadersEnum.SerialNumber_US,
                ReportHeadersEnum.PartNumber_US,
                ReportHeadersEnum.ToolDescription_US,
                ReportHeadersEnum.Origin,
                ReportHeadersEnum.Destination,
                ReportHeadersEnum.Status,
                ReportHeadersEnum.DeviceCompletionTime,
                ReportHeadersEnum.EventCompletionUTC,
            };
            // Recursively walks the column tree. Each leaf is selected exactly when its header is
            // in desiredColumns, while branch nodes are only descended into.
            void CheckColumns(ObservableCollectionRange<ReportTreeNode> nodes)
            {
                foreach (var childNode in nodes)
                {
                    if (childNode.Children?.Count > 0)
                    {
                        CheckColumns(childNode.Children);
                    }
                    else
                    {
                        childNode.ColumnSelected = desiredColumns.Contains(childNode.ColumnHeader);
                    }
                }
            }

            CheckColumns(currentReport.RootNode.Children);
            // This runs after CheckColumns, which would have deselected the process-ID leaf
            // because it is not in desiredColumns. First throws if the root has no such child.
            ReportTreeNode processIdNode = currentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.ToolProcessId_US);
            processIdNode.ColumnSelected = true;
            processIdNode.FilterSelected = true;
            // Since the tool process info report searches for a fixed process ID and the
            // process ID does not exist in the device table, the hidden filter is
            // disabled when using this report
            processIdNode.UsableInReport = false;
            // The process-ID filter must be an integer filter. For a history Id of 42, only rows
            // whose process ID equals 42 are kept.
            ReportIntFilter replyInfoFilter = processIdNode.FilterInfo as ReportIntFilter;
            if (replyInfoFilter != null)
            {
                replyInfoFilter.FilterValue = ToolProcessHistory.Id;
                replyInfoFilter.ReportComparator = ReportComparatorOptions.Equal;
            }
            else
            {
                throw new System.NotSupportedException("Expected ProcessID to have an int filter!");
            }
            // Clears the serial number column's filter, so the process ID is the only filter that
            // narrows the rows.
            currentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.SerialNumber_US).ClearFilterCommand.Execute(null);
            void HandleReportData(List<string[]> data, bool serviceConnectionFailure)
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolProcessInfoVM_RequestReportData, mInfo, () =>
                {
                    // A null result means the download was cancelled, so the grid shows a single
                    // "Report: Cancelled" element instead of rows.
                    if (data == null)
                    {
                        DataGridData.CreateSingleElementDataGrid(GUIStrings.Report, GUIStrings.Cancelled);
                    }
                    else
                    {
                        DataGridData.HandleReportData(data, currentReport);
                    }

                }, null);
            }
            // The download overlay fetches the report and hands the rows to HandleReportData.
            var reportInfo = new ReportDataDownloadVM(wcfReportRequestData, mInfo, HandleReportData, currentReport);
            reportInfo.Launch();
        }

        public ReportDataGridVM DataGridData { get; private set; }

        /// <summary>
        /// The overlay can always be finished or cancelled, and both requests are always accepted.
        /// </summary>
        public bool CanFinish => true;

        public bool CanCancel => true;

        public bool CancelRequest()
        {
            return true;
        }

        public void Dispose()
        {
        }

        public bool FinishRequest()
        {
            return true;
        }
    }
}
