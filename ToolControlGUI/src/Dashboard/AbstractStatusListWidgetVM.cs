/*
 * Presents a dashboard list of status items with two dependent lists, alerts and issued tools,
 * that follow the selected status item. Derived classes supply the data through the abstract Get
 * methods and decide through IsItemAllGood which items count as all good. Refresh replaces all
 * three lists from the database and keeps the selection by matching ObjectId. Selecting or
 * clearing an item refilters the alerts view and reloads issued tools on a background task with
 * its own connection. The status and alert view filters read the shared selection and hide flag,
 * so those views must be refreshed whenever either one changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;

namespace ToolControlGUI.Dashboard
{
    public abstract class AbstractStatusListWidgetVM : AbstractDashboardWidget
    {
        private bool mHideAllGoodObjects;
        private DashboardStatusDisplay mSelectedItem;
        /// <summary>
        /// Set by Refresh while the status list is replaced, and cleared in the view refresh
        /// callback; while it is set, the SelectedStatusItem setter drops every assignment. It is
        /// volatile so a write from one thread is seen by another.
        /// </summary>
        private volatile bool mIgnoreSelectionChanged;
        private int mNumItemsWithAlerts;
        private int mNumItemsWithIssued;

        public abstract string TitleText { get; }
        public abstract bool ShowIssuedFromDeviceCount { get; }
        public abstract string AlertIndicatorToolTip { get; }
        public abstract string IssuedIndicatorToolTip { get; }
        protected abstract List<DashboardStatusDisplay> GetStatusList(IssuedToolTempDb issuedToolTemp);
        protected abstract List<AlertDisplay> GetAlertDisplayList(ToolStatusDb statusDb);
        protected abstract List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(IssuedToolDb issuedToolDb);
        protected abstract bool IsItemAllGood(DashboardStatusDisplay statusDisplay);

        public AbstractStatusListWidgetVM(IDisplayManagerInfo info, int? currentLocationIdOverride, ConditionLocations clearSelectedCommandLocation, bool showHideOkItemsControl) : base(info, currentLocationIdOverride)
        {
            ShowHideItemsControl = showHideOkItemsControl;
            // Without the toggle control the user cannot show all-good items, so they start
            // hidden.
            if (!ShowHideItemsControl)
            {
                mHideAllGoodObjects = true;
            }

            // The collections and their default views are built on the UI thread so the views
            // belong to the UI dispatcher. Filters are attached here so every later refresh
            // applies them; the issued list gets no filter.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                StatusItems = new ObservableCollectionRange<DashboardStatusDisplay>();
                StatusItemsView = CollectionViewSource.GetDefaultView(StatusItems);
                StatusItemsView.Filter = StatusViewFilter;

                AlertItems = new ObservableCollectionRange<AlertDisplay>();
                AlertsView = CollectionViewSource.GetDefaultView(AlertItems);
                AlertsView.Filter = AlertsViewFilter;

                IssuedItems = new ObservableCollectionRange<DashboardIssuedToolDisplay>();
                IssuedItemsView = CollectionViewSource.GetDefaultView(IssuedItems);
            });

            ClearSelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory, clearSelectedCommandLocation, handlerTypeOverride: HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x => { return true; }),
                ExecuteDelegate = (x => { ClearSelectedExecute(); })
            };
        }

        public override void Dispose()
        {
            // Ignored because this becomes a non-terminal error.
            // This is a vm that is used to display a list.
            // It turns out that the list is built even if it is not selected.
            // It corrupts the dialog that called it.
            // Tabs are not disposed, so there never is a reason to explicitly dispose the vm
        }

        public bool ShowHideItemsControl { get; }

        public bool HideAllGoodObjects
        {
            get { return mHideAllGoodObjects; }
            set
            {
                if (mHideAllGoodObjects != value)
                {
                    mHideAllGoodObjects = value;
                    OnPropertyChanged(nameof(HideAllGoodObjects));
                    // Only the status view depends on this flag, so only it is refiltered.
                    StatusItemsView.RefreshOnUIThread();
                }
            }
        }

        /// <summary>
        /// Keeps every item when all-good items are shown; otherwise it keeps only items for which
        /// IsItemAllGood returns false.
        /// </summary>
        private bool StatusViewFilter(object item)
        {
            if (HideAllGoodObjects)
            {
                var statusDisplay = item as DashboardStatusDisplay;
                if (!IsItemAllGood(statusDisplay)) { return true; }
                return false;
            }
            return true;
        }

        public ObservableCollectionRange<DashboardStatusDisplay> StatusItems { get; private set; }

        public DashboardStatusDisplay SelectedStatusItem
        {
            get { return mSelectedItem; }
            set
            {
                // A selection pushed while Refresh is replacing the list is discarded; Refresh
                // restores the previous selection itself.
                if (mIgnoreSelectionChanged) { return; }
                mSelectedItem = value;
                OnPropertyChanged(nameof(SelectedStatusItem));
                AlertsView.RefreshOnUIThread();
                // Issued tools depend on the selection, so they are reloaded off the calling
                // thread on a new connection rather than on the one Refresh holds.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    using (var connect = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connect.Open();
                        RefreshIssuedItems(connect);
                    }
                });
            }
        }

        public ICommand ClearSelectedCommand { get; }
        public ICollectionView StatusItemsView { get; private set; }
        public ICollectionView AlertsView { get; private set; }
        public ObservableCollectionRange<AlertDisplay> AlertItems { get; private set; }
        public ObservableCollectionRange<DashboardIssuedToolDisplay> IssuedItems { get; private set; }
        public ICollectionView IssuedItemsView { get; private set; }

        public int NumItemsWithAlerts
        {
            get { return mNumItemsWithAlerts; }
            private set
            {
                mNumItemsWithAlerts = value;
                OnPropertyChanged(nameof(NumItemsWithAlerts));
            }
        }

        public int NumItemsWithIssued
        {
            get { return mNumItemsWithIssued; }
            private set
            {
                mNumItemsWithIssued = value;
                OnPropertyChanged(nameof(NumItemsWithIssued));
            }
        }

        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            // The previous selection is kept so it can be found again by ObjectId in the new list,
            // which holds different item instances.
            var oldSelectedItem = mSelectedItem;
            mIgnoreSelectionChanged = true;
            StatusItems.ClearAndAddRange(GetStatusList(issuedToolTemp));
            StatusItemsView.RefreshOnUIThread(callback: () =>
            {
                mIgnoreSelectionChanged = false;
                if (oldSelectedItem != null)
                {
                    // Example: if the item with ObjectId 7 was selected and the new list has an
                    // item with ObjectId 7, that item becomes selected and its issued tools
                    // reload. If none matches, FirstOrDefault gives null and the selection is
                    // cleared.
                    SelectedStatusItem = StatusItems.FirstOrDefault(si => si.ObjectId == oldSelectedItem.ObjectId);
                }
            });
            // Counts come from the full list, not the filtered view; for AlertCount values 0, 2
            // and 5, NumItemsWithAlerts becomes 2.
            NumItemsWithAlerts = StatusItems.Count(si => si.AlertCount > 0);
            NumItemsWithIssued = StatusItems.Count(si => si.IssuedCount > 0);

            // All alerts are reloaded here; AlertsViewFilter then narrows them to the selected
            // item.
            AlertItems.ClearAndAddRange(GetAlertDisplayList(new ToolStatusDb(dbConnection)));
            AlertsView.RefreshOnUIThread();
            RefreshIssuedItems(dbConnection);
        }

        private void RefreshIssuedItems(DbConnection dbConnection)
        {
            // No database query runs without a selection; null is passed to ClearAndAddRange
            // instead.
            var issuedToolItems = SelectedStatusItem == null ? null : GetDashboardIssuedTools(new IssuedToolDb(dbConnection));
            IssuedItems.ClearAndAddRange(issuedToolItems);
            IssuedItemsView.RefreshOnUIThread();
        }

        private void ClearSelectedExecute()
        {
            // Goes through the property setter, so the issued-tools reload and the change
            // notification run as for any other selection.
            SelectedStatusItem = null;
            AlertsView.RefreshOnUIThread();
        }

        private bool AlertsViewFilter(object item)
        {
            // With no selection every alert is shown; otherwise only alerts whose DeviceLocationId
            // equals the selected item's ObjectId are shown.
            if (mSelectedItem == null) { return true; }
            AlertDisplay alert = item as AlertDisplay;
            return alert?.DeviceLocationId == mSelectedItem?.ObjectId;
        }
    }
}
