/*
 * Builds the inventory search screen in one constructor pass. A header cache is read from the
 * database when a connection string exists, then a FilterManager is created whose refresh callback
 * reads FilteredView only when invoked, so it can be created before the view exists. The view is
 * then built on the UI thread with the manager's combined filter and three sort keys, and five
 * filters are registered, with initial states taken from the activation mode and employee id.
 * Editing a row moves the view's current item to that tool and opens a SessionToolOverlayVM over
 * the same view.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Windows.Data;
using System.ComponentModel;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Inventory search overlay: a filtered, sorted view over the given tools, with filters preset
    /// by the activation mode.
    /// </summary>
    public class ToolSearchVM : AbstractOverlayVM, IToolGridDevice, IStandardDeviceOverlay
    {
        /// <summary>
        /// Kept alongside FilteredView, which is this source's View; both are assigned only inside
        /// the UI-thread block in the constructor.
        /// </summary>
        private CollectionViewSource mFilteredViewSource;

        public ICollectionView FilteredView { get; private set; }
        private readonly ToolDisplayCache mToolDisplayCache;
        public FilterManager UserFilterManager { get; }
        public string UserInstructions { get; } = GUIStrings.Inventory;
        public ICommand CancelCommand { get; }
        public ICommand EditInstanceCommand { get; }
        public string PrimaryHeader => mToolDisplayCache.PrimaryHeaderGetter();
        public ICommand FinishCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand QrCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand AdvanceCommand { get; }
        /// <summary>
        /// Read when the edit overlay is launched, so a value set after construction applies to
        /// overlays opened afterwards.
        /// </summary>
        public WcfEmployee SessionEmployee { get; set; }

        public ToolSearchVM(ICollection<ToolDisplay> tools, IDisplayManagerInfo info, FilterInventoryPreActivateModes mode, int? initialEmployeeId, WcfEmployee sessionEmployee)
            : base(info)
        {
            SessionEmployee = sessionEmployee;
            // With no connection string the cache stays null and PrimaryHeader would throw when
            // read.
            if (info.DbConnectionString != null)
            {
                // The connection is used only while the cache is built and is disposed before the
                // constructor continues.
                using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    mToolDisplayCache = new ToolDisplayCache(conn, info.UserDefinedFieldCache);
                }
            }

            // Filters refresh the view on the UI thread since they may change from other threads.
            UserFilterManager = new FilterManager(info, () => BaseThreadHelper.RefreshOnUIThread(FilteredView, true), ConditionLocations.ToolSearch_Apply);

            // The view is built on the UI thread because CollectionViewSource is bound to its
            // creating dispatcher; exceptions surface on this thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mFilteredViewSource = new CollectionViewSource { Source = tools };
                FilteredView = mFilteredViewSource.View;
                // The view shows an item only when the manager's combined predicate returns true
                // for it.
                FilteredView.Filter = UserFilterManager.CombinedFilters;
                // Sort order: condition first, then primary grid data, then description.
                FilteredView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.ConditionSort), ListSortDirection.Ascending));
                // Rows with equal ConditionSort are ordered by PrimaryGridData, and ties there
                // fall back to the description.
                FilteredView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.PrimaryGridData), ListSortDirection.Ascending));
                FilteredView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.ToolDescriptionString), ListSortDirection.Ascending));
            });

            // Only filters whose flag matches the mode start active. For example, mode IssuedTools
            // with initialEmployeeId 5 leaves the plain issued filter off and hands 5 to the
            // employee filter, while the same mode with a null id activates the issued filter
            // instead.
            UserFilterManager.SetAvailableFilters(new List<AbstractFilterCandidate>
            {
                new ToolDisplayAlertsFilter(UserFilterManager, info, mode == FilterInventoryPreActivateModes.Alerts),
                new ToolDisplayIssuedFilter(UserFilterManager, info,
                                  activated: mode == FilterInventoryPreActivateModes.IssuedTools && initialEmployeeId == null),
                new ToolDisplayIssuedEmployeeFilter(UserFilterManager, info, initialEmployeeId),
                new ToolDisplayManagedOutOfBoxFilter(UserFilterManager, info, mode == FilterInventoryPreActivateModes.ManagedOutOfBox),
                new ToolDisplayStatusFilter(UserFilterManager, info,
                    showConfirmVerify: mode == FilterInventoryPreActivateModes.NeedsVerifyOrConfirm,
                    showAllStatuses: mode == FilterInventoryPreActivateModes.ShowAllToolStatuses)
            });

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSearch_CancelCommand_Execute)
            { CanExecuteDelegate = x => true, ExecuteDelegate = x => CancelCommandExecute() };

            // Always enabled; EditInstanceCommandExecute ignores any parameter that is not a
            // ToolDisplay, so a null or other row type does nothing.
            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSearchView_EditInstanceCommand_Execute)
            { CanExecuteDelegate = x => true, ExecuteDelegate = EditInstanceCommandExecute };

            // Both delegates go through virtual members, so a subclass changes enablement and
            // behaviour without replacing the command.
            EditInstanceStatusCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSearchView_EditInstanceStatusCommand_Execute)
            {
                CanExecuteDelegate = x => EditInstanceStatusCommandCanExecute,
                ExecuteDelegate = EditInstanceStatusCommandExecute
            };
            // Finish and the station commands are never executable on this screen; Finish would
            // act as Cancel if enabled.
            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSearch_FinishCommand_Execute)
            { CanExecuteDelegate = x => false, ExecuteDelegate = x => CancelCommandExecute() };

            // These station-style commands exist so the screen can expose the members a device
            // overlay binds to, while staying disabled here.
            QrCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.StationSettingsView_QrCommand_Execute)
            { CanExecuteDelegate = x => false, ExecuteDelegate = x => { } };

            HelpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.StationSettingsView_HelpCommand_Execute)
            { CanExecuteDelegate = x => false, ExecuteDelegate = x => { } };

            DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.StationSettingsView_DiagnosticsCommand_Execute)
            { CanExecuteDelegate = _ => false, ExecuteDelegate = _ => { } };

            SettingsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.StationSettingsView_CommandSettings_Execute)
            { CanExecuteDelegate = _ => false, ExecuteDelegate = _ => { } };

            AdvanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.StationSettingsViewVM_AdvanceCommand_CanExecute)
            { CanExecuteDelegate = _ => false, ExecuteDelegate = _ => { } };
        }

        /// <summary>
        /// selectedItem is the command parameter, normally the row the user picked in the grid.
        /// </summary>
        void EditInstanceCommandExecute(object selectedItem)
        {
            if (selectedItem is ToolDisplay)
            {
                // The view's current item is moved first because the overlay opens on
                // FilteredView.CurrentItem and navigates from there.
                ThreadHelper.MoveCurrentToOnUIThread(FilteredView, selectedItem);
                LaunchEditInstanceOverlay();
            }
        }

        protected virtual void LaunchEditInstanceOverlay()
        {
            // The same view instance is passed, so the overlay works on this screen's current
            // filters, sort order and current item.
            new SessionToolOverlayVM(Info, SessionEmployee, FilteredView).Launch();
        }

        public ICommand EditInstanceStatusCommand { get; }

        /// <summary>
        /// Status editing is off here; subclasses enable it by overriding both members.
        /// </summary>
        protected virtual bool EditInstanceStatusCommandCanExecute => false;

        /// <summary>
        /// Does nothing here; it only runs if a subclass makes EditInstanceStatusCommandCanExecute
        /// return true.
        /// </summary>
        protected virtual void EditInstanceStatusCommandExecute(object selectedItem)
        {
        }

        void CancelCommandExecute()
        {
            // Cancel closes the overlay directly; this screen has no edits to keep or confirm.
            OnFinished();
        }

    }
}
