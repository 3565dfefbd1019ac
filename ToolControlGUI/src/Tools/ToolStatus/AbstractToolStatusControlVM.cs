/*
 * Base view model for a tool's status list and for the menu of status types that can be added. It
 * filters the given types by subclass support, by the protected flag and by employee permission,
 * then wraps them as selectable displays. It builds WPF collection views on the UI thread: types
 * sorted by display name, statuses by date applied. Refresh recomputes which statuses may be
 * cleared and hides types that already have an active status. Subclasses supply the statuses
 * collection, the commands, the permissions array and the reaction to a selected type. The two
 * Create methods build the views; until then both refreshes skip their view refresh.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
    using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolStatus
{
    public abstract class AbstractToolStatusControlVM : NotifyPropertyChangedBase
    {
        #region Fields
        protected readonly IDisplayManagerInfo mInfo;
        protected readonly IEnumerable<WcfStatusType> mStatusTypes;
        /// <summary>
        /// Flat permission array indexed by offset plus status id. When it is null, no status may
        /// be created or cleared.
        /// </summary>
        protected bool[] mPermissions;

        protected CollectionViewSource mAvailableStatusTypesSource;
        private Boolean mNoAvailableTypes;
        protected readonly ObservableCollectionRange<ScreenObjectSelectorDisplay> mAvailableStatusTypesCollection = new ObservableCollectionRange<ScreenObjectSelectorDisplay>();

        protected CollectionViewSource mToolStatusesCollectionViewSource;
        #endregion
        #region Constructors
        protected AbstractToolStatusControlVM(IDisplayManagerInfo info, IEnumerable<WcfStatusType> statusTypes)
        {
            mInfo = info;
            mStatusTypes = statusTypes;
        }
        #endregion

        #region Methods
        public void Refresh()
        {
            RefreshToolStatuses();
            RefreshAvailableStatusTypes();
        }
        #endregion

        #region Properties
        public ICollectionView AvailableStatusTypesCollectionView
        { get; private set; }

        public abstract ICommand AddStatusCommand
        { get; }

        public abstract ICommand DiagnosticsCommand
        { get; }

        public ICollectionView ToolStatusesCollectionView
        { get; private set; }

        public abstract ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; }
        #endregion

        #region Methods

        protected (Boolean canCreate, Boolean canClear) GetStatusPermissions(int statusId)
        {
            if (mPermissions == null)
                return (false, false);
            else
                return (mPermissions[1024 + statusId - 1], mPermissions[1152 + statusId - 1]);
        }

        /// <summary>
        /// A type is offered when the employee may either create or clear it. Subclasses can
        /// override this to narrow the rule.
        /// </summary>
        protected virtual Boolean GetStatusPermission(int statusId)
        {
            var permissions = GetStatusPermissions(statusId);
            return permissions.canCreate || permissions.canClear;
        }

        protected void CreateAvailableStatusTypesCollectionView()
        {
            // Types that are unsupported, protected or not permitted are dropped entirely rather
            // than hidden, and each display calls OnStatusTypeSelected when it is picked.
            mAvailableStatusTypesCollection.ClearAndAddRange(mStatusTypes.Where(st => IsStatusTypeSupported(st) && !st.Protected && GetStatusPermission(st.Id)).
                                                                          Select(st => new ScreenObjectSelectorDisplay(st, OnStatusTypeSelected, mInfo.ErrorHandlerFactory,
                                                                                                                       st.Background, true)).ToList());

            // Visibility and NoAvailableTypes are set before the view exists. The view refresh in
            // that method is skipped while the view is null.
            RefreshAvailableStatusTypes();

            // The CollectionViewSource is created on the UI thread, and any exception is raised
            // back on the calling thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mAvailableStatusTypesSource = new CollectionViewSource
                                             { Source = mAvailableStatusTypesCollection };

                AvailableStatusTypesCollectionView = mAvailableStatusTypesSource.View;
                AvailableStatusTypesCollectionView?.SortDescriptions.Add(new SortDescription("ScreenObject.DisplayName", ListSortDirection.Ascending));
            });
        }

        protected virtual Boolean IsStatusTypeSupported(WcfStatusType statusType)
        { return true; }

        /// <summary>
        /// Sets IsVisible on a type unless an active status of that type is already on the tool.
        /// </summary>
        protected void RefreshAvailableStatusTypes()
        {
            // With no statuses collection every type keeps its current visibility.
            if (ToolStatusesCollection != null)
            {
                foreach (var ast in mAvailableStatusTypesCollection)
                    ast.IsVisible = !ToolStatusesCollection.Any(s => s.IsActive && s.ToolStatus.StatusID == ast.ScreenObject.Id);
            }
            // Counts all wrapped types, hidden ones included, so it is true only when no type
            // passed the filter, not when all are in use.
            NoAvailableTypes = (mAvailableStatusTypesCollection.Count == 0);
            AvailableStatusTypesCollectionView?.RefreshOnUIThread();
        }

        public Boolean NoAvailableTypes
        {
            get
            { return mNoAvailableTypes; }
            set
            {
                mNoAvailableTypes = value;
                // Raises the change notification on every set, even when the value is unchanged.
                OnPropertyChanged("NoAvailableTypes");
            }
        }

        protected void CreateToolStatusesCollectionViewSource()
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => 
            {
                // With no statuses collection the source is empty, so the view shows nothing until
                // this method runs again.
                if (ToolStatusesCollection == null)
                    mToolStatusesCollectionViewSource = new CollectionViewSource();
                else
                    mToolStatusesCollectionViewSource = new CollectionViewSource { Source = ToolStatusesCollection };

                ToolStatusesCollectionView = mToolStatusesCollectionViewSource.View;
                ToolStatusesCollectionView?.SortDescriptions.Add(new SortDescription("ToolStatus.DateApplied", ListSortDirection.Ascending));
            });

            // Runs after the UI-thread block and marks which statuses the current employee may
            // clear. A missing employee passes a null id.
            ToolStatusesCollection?.RefreshCanClear(mPermissions, mInfo.CurrentEmployee?.Id);
        }

        private void RefreshToolStatuses()
        {
            if (ToolStatusesCollection != null)
                ToolStatusesCollection.RefreshCanClear(mPermissions, mInfo.CurrentEmployee?.Id);

            // The view is refreshed only after the clear permissions change, so sorting and
            // display reflect the new values.
            ToolStatusesCollectionView?.RefreshOnUIThread();
        }

        protected abstract void OnStatusTypeSelected(IScreenObject screenObjectDisplay);
        #endregion
    }
}
