/*
 * Shows a filterable list of scheduled reports for the item chosen in an object editor and lets
 * the user delete one. ChangeSelection stores the id, and the list is rebuilt on a selection
 * change, on CreateNew and on each ScheduledReportUpdateEvent. A rebuild loads rows through the
 * injected getter, sets each row's CanDelete from a location permission check, reads SMTP
 * settings, then swaps in a new collection view on the UI thread. Deleting sends the flagged
 * original record through ScheduledReportGuiUpdater. Dispose must run to drop the two event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    public class ScheduledReportsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        public ICommand DeleteScheduledReportCommand { get; }

        public int SelectedId { get; private set; }

        public ICollectionView ScheduledReports { get; private set; }

        protected CollectionViewSource mScheduledReportsCollection;

        public ScheduledReportDisplay SelectedReport
        {
            get => mSelectedReport;
            set
            {
                mSelectedReport = value;
                OnPropertyChanged(nameof(SelectedReport));
            }
        }

        public SmtpParameters EmailParameters
        {
            get => mEmailParameters;

            set
            {
                if (value != mEmailParameters)
                {
                    mEmailParameters = value;
                    OnPropertyChanged(nameof(EmailParameters));
                }
            }
        }

        /// <summary>
        /// Decides which reports belong to the selection; it receives a getter, the open connection
        /// and SelectedId.
        /// </summary>
        private readonly Func<WcfScheduledReportGetter, DbConnection, int, List<WcfScheduledReport>> mGetReportsFunction;
        private ScheduledReportDisplay mSelectedReport;
        private SmtpParameters mEmailParameters;

        public ScheduledReportsVM(IDisplayManagerInfo info, Func<WcfScheduledReportGetter, DbConnection, int, List<WcfScheduledReport>> getReportsFunction, ConditionLocations deleteScheduledReportConditionLocation) : base(info)
        {
            mGetReportsFunction = getReportsFunction;

            // The third argument keeps a strong reference to the handler, so without the
            // Unsubscribe calls in Dispose this view model stays alive and keeps reloading on
            // every update.
            mInfo.EventManager.GetEvent<ScheduledReportUpdateEvent>().Subscribe(OnScheduledReportUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);

            DeleteScheduledReportCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                deleteScheduledReportConditionLocation,
                HandlerType.DisplayOverlay_Background,
                true)
            {
                CanExecuteDelegate = x => CanDeleteScheduledReportCommandExecute(),
                ExecuteDelegate = x => DeleteScheduledReportCommandExecute()
            };
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<ScheduledReportUpdateEvent>().Unsubscribe(OnScheduledReportUpdated);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);

            base.Dispose();
        }

        protected override void OnFilterRefresh()
        {
            // Null until the first refresh has built a view.
            ScheduledReports?.RefreshOnUIThread();
        }

        private bool CanDeleteScheduledReportCommandExecute()
        {
            // No selection disables the command.
            if (SelectedReport == null) return false;
            return SelectedReport.CanDelete;
        }

        private void DeleteScheduledReportCommandExecute()
        {
            // Rechecked because Execute can be invoked without a prior CanExecute query.
            if (!SelectedReport.CanDelete) return;

			WcfScheduledReport updatedObject = SelectedReport.OriginalReport;
			updatedObject.Delete = true;

            var updater = new ScheduledReportGuiUpdater(updatedObject);
            updater.SendUpdateToService(mInfo);

            // Reached only if SendUpdateToService returned without throwing.
            new MessageOverlayVM(GUIStrings.SubscriptionDeleted, mInfo).Launch();
        }

        /// <summary>
        /// reportId is ignored; the whole list is reloaded for the current SelectedId.
        /// </summary>
        protected void OnScheduledReportUpdated(int reportId)
        {
            RefreshScheduledReportDisplay();
        }

        #region refresh

        private void RefreshScheduledReportDisplay()
        {
            UpdateScheduledReportCollectionView();
        }

        private void OnServiceParametersUpdated(WcfServiceParameters parameters)
        {
            EmailParameters = parameters.SmtpParams;
        }

        /// <summary>
        /// Runs on the calling thread, which is a background thread for event callbacks, so the
        /// database work stays off the UI thread.
        /// </summary>
        private void UpdateScheduledReportCollectionView()
        {
            List<ScheduledReportDisplay> reportObjects;

            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                // SelectedId is 0 until ChangeSelection has run with non-null permissions.
                reportObjects = mGetReportsFunction
                    .Invoke(new WcfScheduledReportGetter(connection), connection, SelectedId)
                    .Select(x => new ScheduledReportDisplay(x, connection))
                    .ToList();

                var treeDb = new LocationTreeDb(connection);

                foreach (var displayItem in reportObjects)
                {
                    // The result drives the delete command's CanExecute for that row.
                    displayItem.CanDelete = treeDb.PermissionCheck(
                        mInfo.CurrentEmployee.Id, displayItem.OriginalReport.LocationId,
                        Permissions.WcfScheduledReport_CreateEdit | Permissions.WcfScheduledReport_Delete);
                }

                // SMTP settings are refreshed here as well as by ServiceParametersUpdateEvent.
                EmailParameters = new ServiceParametersDb(connection).GetServiceParameters().SmtpParams;
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // A new view is built each time, so the filter predicate must be attached again.
                mScheduledReportsCollection = new CollectionViewSource() { Source = reportObjects };
                ScheduledReports = mScheduledReportsCollection.View;
                ScheduledReports.Filter = FilterPredicate;

                OnPropertyChanged(nameof(ScheduledReports));
            });
        }

        #endregion

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            // Null permissions leave both the selection and the list unchanged.
            if (permissions == null) return;

            SelectedId = id;
            RefreshScheduledReportDisplay();
        }

        /// <summary>
        /// locationId and permissions are ignored; the list is reloaded for the current SelectedId.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshScheduledReportDisplay();
        }

        #endregion
    }
}
