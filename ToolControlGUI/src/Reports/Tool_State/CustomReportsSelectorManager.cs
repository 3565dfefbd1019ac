/*
 * Owns the custom report selector for one report type and rebuilds it when a stored report it
 * could show changes. Report update events arrive by id on a background thread, the report is
 * loaded from the database under a lock, and a visible one triggers a new CustomReportsSelectorVM
 * that keeps the previously selected report id. If the selected report itself changed, the
 * selection callback runs again in the background. Dispose unsubscribes and drops the selector and
 * the callback.
 */
using Common;
using System;
using System.Linq;
using System.Windows.Controls;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlReports;
using ToolControlSystem;
using ToolControlGUI.Shared.FileManagement;
using System.Windows;
using ToolControlSystem.Wcf;
using System.Data.Common;
using Newtonsoft.Json;
using ToolControlDatabase;
using ToolControlDatabase.Getters;

namespace ToolControlGUI.Reports.Tool_State
{
    public class CustomReportsSelectorManager : NotifyPropertyChangedBase, IDisposable
    {
        
        private readonly IDisplayManagerInfo mInfo;
        private readonly ReportTypes mReportType;
        private Action mSelectionChangedCallback;
        /// <summary>
        /// Serializes update handling, so two events cannot rebuild the selector at the same time.
        /// </summary>
        private readonly object mCustomerReportUpdatedLock = new object();

        public CustomReportsSelectorManager(IDisplayManagerInfo info, ReportTypes reportType, Action selectionChangedCallback, bool listenForReportUpdates)
        {
            mInfo = info;
            mReportType = reportType;
            mSelectionChangedCallback = selectionChangedCallback;
            CreateCustomReportsSelector();
            if (listenForReportUpdates)
            {
                // The third argument keeps a strong reference to the handler, so Dispose is what
                // removes the subscription.
                mInfo.EventManager.GetEvent<ReportUpdateEvent>().Subscribe(OnReportUpdated,
                    Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            }
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ReportUpdateEvent>().Unsubscribe(OnReportUpdated);
            mSelectionChangedCallback = null;
            mSelector?.Dispose();
            mSelector = null;
        }

        CustomReportsSelectorVM mSelector;
        public CustomReportsSelectorVM Selector
        {
            get => mSelector;
            set
            {
                if(mSelector != value)
                {
                    mSelector = value;
                    OnPropertyChanged("Selector");
                }
            }
        }

        private void CreateCustomReportsSelector()
        {
            // The selected id is read before disposal so the new selector starts on the same
            // report, as long as it is still listed.
            var selectedCustomReportId = Selector?.SelectedCustom?.Id;
            Selector?.Dispose();
            Selector = new CustomReportsSelectorVM(mInfo, mReportType, mSelectionChangedCallback, selectedCustomReportId);
        }

        /// <summary>
        /// Event handler for ReportUpdateEvent -- all windows
        /// that want to receive updates from us will receive it from this event
        /// </summary>
        void OnReportUpdated(int id)
        {
            lock (mCustomerReportUpdatedLock)
            {
                WcfReport report;
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    report = new WcfReportGetter(connection).GetByPrimaryKey(id);
                }
                OnReportUpdated(report);
            }
        }

        public void OnReportUpdated(WcfReport report)
        {
            // Computed before a rebuild replaces Selector; a null report never counts as the
            // selected one.
            var selectedIdIsUpdated = report != null && report.Id == Selector?.SelectedCustom?.Id;
            if (Selector.IsCustomReportVisible(report))
            {
                // A rebuild reloads the whole list, so renamed, new or changed visible reports all
                // show up.
                CreateCustomReportsSelector();
            }

            if (selectedIdIsUpdated)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(mSelectionChangedCallback);
            }
        }
    }
}
