/*
 * Lists the custom reports that the current user may pick for one report type and reports changes
 * in the selection. The constructor loads every stored report, keeps the visible ones as
 * ReportSelection items and builds the collection view on the UI thread; an empty list gives a
 * null source. Setting SelectedCustom to a new value stores it, raises change notification and
 * runs the callback as a background task, while UpdateSelectedCustom only stores and notifies. The
 * initial selection is written straight to the field, so construction never fires the callback.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlReports;
using ToolControlSystem;
using ToolControlGUI.Shared.FileManagement;
using System.Windows.Data;
using System.Windows;
using ToolControlSystem.Wcf;
using System.Data.Common;
using Newtonsoft.Json;
using ToolControlDatabase.Getters;
using ToolControlDatabase;

namespace ToolControlGUI.Reports.Tool_State
{
    /// <summary>
    /// Contains the ComboBox that shows all custom reports for a given ReportType
    /// that are shared or created by the currently logged in employee
    /// </summary>
    public class CustomReportsSelectorVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly ReportTypes mReportType;
        private Action mSelectionChangedCallback;
        protected System.Windows.Data.CollectionViewSource mCustomReportsViewSource;

        public CustomReportsSelectorVM(IDisplayManagerInfo info, ReportTypes reportType, Action selectionChangedCallback, int? initialCustomReportId)
        {
            mInfo = info;
            mReportType = reportType;
            mSelectionChangedCallback = selectionChangedCallback;
            // Clearing goes through SelectedCustom, so it also triggers the selection callback.
            ClearCustomCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.T1550, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ClearCustomExecute()
            };

            List<WcfReport> customReports;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                customReports = new WcfReportGetter(connection).GetAll().Where(cr => IsCustomReportVisible(cr)).ToList();
            }
            var reportSelections = customReports.Select(x => new ReportSelection(x.Id, x.ReportType, x.Name, x.Description, x.Owner, x.Data)).ToList();
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mCustomReportsViewSource = new CollectionViewSource() { Source = reportSelections.Count == 0 ? null : reportSelections };
                CustomReports = mCustomReportsViewSource.View;
            });
            // Null when no id was given or when that report is not in the visible list.
            mSelectedCustom = reportSelections.FirstOrDefault(rs => rs.Id == initialCustomReportId);
        }

        public void Dispose()
        {
            // After disposal, any later selection change runs a null callback.
            mSelectionChangedCallback = null;
        }

        public ICollectionView CustomReports { get; private set; }

        /// <summary>
        /// Returns true if the report is of this selector's report type
        /// and either has no owner or is owned by the current employee
        /// </summary>
        public bool IsCustomReportVisible(WcfReport report) =>
            (report != null) && (report.ReportType == mReportType
                && ((report.Owner != null && report.Owner == mInfo.CurrentEmployee.Id)
                || report.Owner == null));

        #region Bound properties

        ReportSelection mSelectedCustom;
        public ReportSelection SelectedCustom
        {
            get => mSelectedCustom;
            set
            {
                // Assigning a value equal to the current one does nothing.
                if(mSelectedCustom != value)
                {
                    UpdateSelectedCustom(value);
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(mSelectionChangedCallback);
                }
            }
        }

        /// <summary>
        /// Changes the selection and notifies bindings without running the selection callback.
        /// </summary>
        public void UpdateSelectedCustom(ReportSelection update)
        {
            mSelectedCustom = update;
            OnPropertyChanged("SelectedCustom");
        }

        #endregion
        #region commands
        public ICommand ClearCustomCommand { get; }

        void ClearCustomExecute()
        {
            SelectedCustom = null;
        }

        #endregion
    }
}
