/*
 * Dashboard widget that shows a saved custom report as a data grid. The constructor looks the
 * report up by id, builds a request and report object from the stored node tree, and subscribes to
 * report-update events. Refresh then runs the report against the caller's connection and feeds the
 * grid. If the report is missing, fails to build or can't run against the local database, both
 * request and report are cleared and Refresh does nothing. LaunchConfiguration lets the user pick
 * another report, which replaces the loaded one and becomes the widget's ConfigId.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Dashboard
{
    public class CustomReportWidget : AbstractDashboardWidget
    {
        /// <summary>
        /// Id of the backing report. It arrives as the factory's configSetting and goes back out as
        /// ConfigId.
        /// </summary>
        private int mCustomReportId;
        /// <summary>
        /// Request and report are either both set or both null; Refresh checks both before running.
        /// </summary>
        private WcfReportRequestData mReportRequest;
        private AbstractReport mReport;

        public string ReportTitle { get; set; }
        public override int ConfigId => mCustomReportId;

        /// <summary>
        /// Personal dashboards list the current employee's reports, while others pass owner -1.
        /// Only report types that can run against the local database are offered. The callback is
        /// handed to the overlays and reports true only when a report was picked and loaded.
        /// </summary>
        public override void LaunchConfiguration(bool isPersonalDashboard, Action<bool> callback)
        {
            List<WcfReport> allwcfReports;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var wcfReportGetter = new WcfReportGetter(dbConnection);
                allwcfReports = wcfReportGetter.FilterByOwnerId(isPersonalDashboard ? mInfo.CurrentEmployee.Id : -1, true);
            }
            var supportedReports = allwcfReports
                .Where(r => ReportDataDownloadVM.RequestSupportsLocalDbAccess(r.ReportType, mInfo.GuiType, true))
                .ToList();

            if (supportedReports.Count == 0)
            {
                var overlayVM = new MessageOverlayVM(GUIStrings.CustomReportNoneAvailable, mInfo, () => OnCustomReportSelected(callback, null));
                overlayVM.Launch();
                return;
            }

            var title = $"{GUIStrings.CustomReportSelectForControl}{(isPersonalDashboard ? string.Empty : $"\n{GUIStrings.CustomReportGlobalDashboardMustBePublic}")}";
            var selections = supportedReports.Select(r => new ReportSelection(r.Id, r.ReportType, r.Name, r.Description, r.Owner, null)).ToList();
            var listOverlay = new ListPickerOverlayVM(mInfo, title, selections, null, sr => OnCustomReportSelected(callback, sr));
            listOverlay.Launch();
        }

        /// <summary>
        /// A null selection leaves the current report id and the loaded report untouched.
        /// </summary>
        private void OnCustomReportSelected(Action<bool> callback, IScreenObject selectedReport)
        {
            if (selectedReport != null)
            {
                mCustomReportId = selectedReport.Id;
                LoadReport(mCustomReportId);
            }

            callback?.Invoke(selectedReport != null);
        }

        public ReportDataGridVM DataGridData { get; }

        public CustomReportWidget(IDisplayManagerInfo info, int? currentLocationIdOverride, int customReportId) : base(info, currentLocationIdOverride)
        {
            mCustomReportId = customReportId;
            DataGridData = new ReportDataGridVM(info);
            LoadReportData();

            // The command is enabled only while the grid reports active filtering.
            ClearAllFiltersCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Dashboard, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => IsFiltered,
                ExecuteDelegate = (x) => ClearFilters()
            };

            // The subscription holds a strong reference and runs on a background thread. The event
            // keeps this widget alive until Dispose unsubscribes, and the handler runs off the UI
            // thread.
            mInfo.EventManager.GetEvent<ReportUpdateEvent>().Subscribe(OnReportUpdatedEvent, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<ReportUpdateEvent>().Unsubscribe(OnReportUpdatedEvent);
            DataGridData.Dispose();
        }

        /// <summary>
        /// The title falls back to the not-available text whenever loading left mReport null.
        /// </summary>
        private void LoadReportData()
        {
            LoadReport(mCustomReportId);
            ReportTitle = mReport?.Name ?? GUIStrings.BackingReportNotAvailable;
        }

        /// <summary>
        /// Update events for other report ids are ignored.
        /// </summary>
        private void OnReportUpdatedEvent(int reportId)
        {
            if (reportId == mCustomReportId)
            {
                Log.Write("Rebuilding dashboard report widget after report updated event");
                LoadReportData();
                mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Publish(-1);
            }
        }

        public ICommand ClearAllFiltersCommand { get; }
        public bool IsFiltered => DataGridData.IsFiltered;

        public void ClearFilters()
        {
            DataGridData.ClearFilters();
        }

        /// <summary>
        /// Every failure path, including a thrown exception, clears both mReportRequest and
        /// mReport, so a previously loaded report is never refreshed under the new id. The location
        /// id captured here is overwritten on each refresh.
        /// </summary>
        private void LoadReport(int reportId)
        {
            try
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    var getter = new WcfReportGetter(dbConnection);
                    var report = getter.GetByPrimaryKey(reportId);
                    if (report != null)
                    {
                        mReportRequest = new WcfReportRequestData(
                            report.ReportType, mInfo.DbConnectionString, Thread.CurrentThread.CurrentCulture.Name,
                            TimeZoneInfo.Local.Id, CurrentLocationId, null, reportId, true);

                        if (ReportDataDownloadVM.RequestSupportsLocalDbAccess(report.ReportType, mInfo.GuiType, true))
                        {
                            var reportTree = AbstractReport.DataContractDeserializeReportNodes(report.Data);
                            mReport = ReportFactory.CreateReport(mReportRequest, reportTree);
                            mReport.Name = report.Name;
                            mReport.Description = report.Description;
                        }
                        else
                        {
                            mReportRequest = null;
                            mReport = null;
                            Log.Write(Log.Type.ERROR, $"Requested report id {reportId} type {report.ReportType} for custom report widget does not support local access");
                        }
                    }
                    else
                    {
                        mReportRequest = null;
                        mReport = null;
                        Log.Write(Log.Type.ERROR, $"Could not load requested report id {reportId} for custom report widget");
                    }
                }
            }
            catch (Exception ex)
            {
                mReportRequest = null;
                mReport = null;
                Log.Write(Log.Type.EXCEPTION, $"Failed to construct report id {reportId} for custom report widget:\n{ex}");
            }
        }

        /// <summary>
        /// The location id is re-read on every refresh because the display's current location can
        /// change after loading. Any failure replaces the grid contents with a single error cell
        /// rather than leaving stale rows.
        /// </summary>
        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            if (mReportRequest != null && mReport != null)
            {
                mReportRequest.CurrentLocationId = CurrentLocationId;
                try
                {
                    var data = ReportFactory.GetReportData(mReportRequest, mReport, dbConnection);
                    DataGridData.HandleReportData(data, mReport, 3);
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Type.EXCEPTION, $"Failed to refresh custom report widget, id: {mReportRequest.ReportId}, type {mReportRequest.ReportType}, locId: {mReportRequest.CurrentLocationId}\n{ex}");
                    DataGridData.ClearData();
                    DataGridData.CreateSingleElementDataGrid(GUIStrings.Error, $"{GUIStrings.Error} @ {GUIStrings.Refresh}");
                }
            }
        }
    }
}
