/*
 * Generic base view model for a tool grid: it owns the Tools collection and its default
 * ICollectionView, both created on the UI thread. The constructor builds the list once, then
 * installs the view filter and sorts. Text filter changes are debounced by a one-shot timer, which
 * refreshes the view and optionally reports the filter to a callback. Refresh lets only one run be
 * active at a time. Calls arriving meanwhile are merged into a single pending rerun, started in
 * the background once the UI refresh completes. CollectionLock guards the list during refresh and
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.Timers;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using System.Windows;
using ToolControlSystem.DisplayClasses;
using System.Transactions;
using System.Data.Common;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlSystem.Wcf;
using BaseThreadHelper = ToolControlSystem.BaseThreadHelper;
using Reports;

namespace ToolControlGUI.Tools
{
    public abstract class AbstractToolListVM<T_TOOLDISPLAY> : NotifyPropertyChangedBase, IToolGridDevice, IDisposable where T_TOOLDISPLAY : class, IToolDisplay
    {
        protected readonly IDisplayManagerInfo mInfo;
        protected int mLocationId;

        public ICollectionView ToolsView { get; protected set; }
        public ToolControlSystem.ObservableCollectionRange<T_TOOLDISPLAY> Tools { get; protected set; }
        /// <summary>
        /// Held by Refresh and Dispose while they touch Tools, so a rebuild and disposal of the
        /// items never overlap.
        /// </summary>
        public object CollectionLock { get; } = new object();

        /// <summary>
        /// Runs from the base constructor, before any derived constructor body, so fields assigned
        /// there are not yet set on that first call. Later it is called from Refresh with
        /// CollectionLock held.
        /// </summary>
        protected abstract void BuildToolsList(int filteredLocationId);

        private bool mIsDisposed = false;

        // Filters
        protected int mSelectedFilterChoiceIndex = 0;

        private string mFilterText;
        /// <summary>
        /// Every change restarts the debounce timer, so the view refresh follows the last keystroke
        /// rather than each one.
        /// </summary>
        public string FilterText { get { return mFilterText; } set { if (mFilterText != value) {  mFilterText = value; FilterTextChanged(); OnPropertyChanged(nameof(FilterText)); } } }
        private readonly object mTimerLockObject = new object();
        /// <summary>
        /// Null whenever no debounced filter refresh is pending; the timer callback clears it after
        /// firing.
        /// </summary>
        private OneShotTimer mFilterTextDelay;

        /// <summary>
        /// Optional; receives (filter text, selected drop-down choice) on a background task after
        /// the debounce fires.
        /// </summary>
        protected Action<(string, string)> mFilterChangeCallback;

        protected AbstractToolListVM(IDisplayManagerInfo info, int filteredLocationId, bool supportsEditInstance = false)
        {
            mInfo = info;
            mLocationId = filteredLocationId;

            // Tools and ToolsView must exist before BuildToolsList fills them and before the
            // filter and sorts are set below.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ToolsViewInit();
            });

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            Log.Write("Building Tools List");
            BuildToolsList(mLocationId);

            stopwatch.Stop();

            Log.Write($"Loading {Tools.Count} tools took {stopwatch.ElapsedMilliseconds} msecs ({((double)stopwatch.ElapsedMilliseconds / Tools.Count):0.0} per tool)");

            // Deferring lets the filter and both sorts take effect in one view refresh instead of
            // three.
            using (ToolsView.DeferRefresh())
            {
                ToolsView.Filter = ToolsViewFilter;
                ToolsViewAddSorts();
            }

            // CanExecute is fixed by the constructor argument and never changes afterwards.
            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.All, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => supportsEditInstance,
                ExecuteDelegate = EditInstanceCommandExecute,
            };
        }

        public virtual void Dispose()
        {
            // The flag is set before taking CollectionLock, so any Refresh that gets the lock
            // after this aborts instead of using disposed tools.
            mIsDisposed = true;
            lock (CollectionLock)
            {
                foreach (var tool in Tools)
                    if (tool is IDisposable disposableTool)
                        disposableTool.Dispose();
            }
        }

        public abstract string PrimaryHeader { get; }

        protected virtual void ToolsViewInit()
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Tools = new ToolControlSystem.ObservableCollectionRange<T_TOOLDISPLAY>();
                // This is the shared default view for Tools, so the filter and sorts set on it
                // apply to every binding that uses that default view.
                ToolsView = CollectionViewSource.GetDefaultView(Tools);
            });
        }

        protected virtual bool ToolsViewFilter(object item)
        {
            return FilterTextSearch(item as IToolDisplay);
        }

        protected virtual bool FilterTextSearch(IToolDisplay item)
        {
            // Blank or whitespace text lets every item through.
            if (string.IsNullOrWhiteSpace(FilterText))
                return true;

            var itemStrings = new List<string>() { item.PrimaryGridData, item.ToolDescriptionString, item.IssuedToolDescriptionString };

            // Case-insensitive substring match on any of the three strings; for example, "drill"
            // matches a description of "Cordless Drill".
            return itemStrings.Any(s => s.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Override this property (the getter) to return a list of strings that are displayed in the dialog the user can search with
        /// </summary>
        public virtual List<string> FilterDropDownChoices { get; }

        /// <summary>
        /// Stays false unless a subclass overrides FilterDropDownChoices to return a list.
        /// </summary>
        public bool ShowFilterDropDown { get { return FilterDropDownChoices != null; } }

        private void FilterTextChanged()
        {
            // Example: edits at 0, 300 and 600 ms create the timer on the first edit and reset it
            // twice, so the view refreshes once, at about 1600 ms.
            int delay = 1000;

            lock (mTimerLockObject)
            {
                if (mFilterTextDelay == null)
                {
                    mFilterTextDelay = new OneShotTimer(x =>
                    {
                        lock (mTimerLockObject)
                        {
                            // Checked under the same lock because the timer thread can race with a
                            // Reset from a new keystroke; the null check skips a callback whose
                            // timer is already cleared.
                            if (mFilterTextDelay != null)
                            {
                                BaseThreadHelper.RefreshOnUIThread(ToolsView);

                                if (mFilterChangeCallback != null)
                                {
                                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mFilterChangeCallback(GetFilterChangedCallbackArguments()));
                                }

                                // The timer disposes itself and clears the field, so the next text
                                // change starts a fresh timer.
                                mFilterTextDelay.Dispose();
                                mFilterTextDelay = null;
                            }
                        }
                    }, delay);

                    mFilterTextDelay.Start();
                }
                else
                {
                    mFilterTextDelay.Reset(delay);
                }
            }
        }

        /// <summary>
        /// Returns a tuple of the (filter content text, filter selection text) from the UI
        /// </summary>
        /// <returns>tuple (filter content text, filter selection text)</returns>
        private (string, string) GetFilterChangedCallbackArguments()
        {
            // An out-of-range index returns (null, null), dropping the filter text as well.
            if (mSelectedFilterChoiceIndex < 0 || mSelectedFilterChoiceIndex >= FilterDropDownChoices.Count())
                return (null, null);
            return (FilterText, FilterDropDownChoices[mSelectedFilterChoiceIndex]);
        }

        public int SelectedFilterChoiceIndex
        {
            get
            {
                return mSelectedFilterChoiceIndex;
            }
            // Always notifies and refreshes the view, even for the same index, but does not invoke
            // mFilterChangeCallback.
            set
            {
                mSelectedFilterChoiceIndex = value;
                OnPropertyChanged(nameof(SelectedFilterChoiceIndex));
                BaseThreadHelper.RefreshOnUIThread(ToolsView);
            }
        }

        protected virtual void ToolsViewAddSorts()
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Rows sort by primary grid data, with ties broken by tool description.
                ToolsView.SortDescriptions.Add(new SortDescription(nameof(IToolDisplay.PrimaryGridData), ListSortDirection.Ascending));
                ToolsView.SortDescriptions.Add(new SortDescription(nameof(IToolDisplay.ToolDescriptionString), ListSortDirection.Ascending));
            });
        }

        private object mRefreshLock = new object();
        private bool mRefreshActive = false;
        /// <summary>
        /// Item1 records that another refresh was requested while one was active; Item2 ORs
        /// together whether any of those requests asked for a rebuild.
        /// </summary>
        private (bool, bool) mRefreshPending = (false, false);
        protected virtual void Refresh(bool rebuildList = false)
        {
            // Example: while Refresh(false) runs, Refresh(true) and then Refresh(false) arrive,
            // leaving (true, true). When the UI refresh finishes, a single Refresh(true) is
            // started in the background.
            lock (mRefreshLock)
            {
                if (mRefreshActive)
                {
                    mRefreshPending.Item1 = true;
                    mRefreshPending.Item2 |= rebuildList;
                    return;
                }
                mRefreshActive = true;
            }

            try
            {
                lock (CollectionLock)
                {
                    if (mIsDisposed)
                    {
                        Log.Write("Disposed ... aborting refresh");
                        return;
                    }

                    if (rebuildList)
                        BuildToolsList(mLocationId);

                    RefreshSpecialHandler(rebuildList);

                    // The active flag is cleared in this completion delegate, not when the method
                    // returns, so refreshes stay serialized until the UI side has run.
                    BaseThreadHelper.RefreshOnUIThread(ToolsView, true, () =>
                    {
                        lock (mRefreshLock)
                        {
                            mRefreshActive = false;
                            if (mRefreshPending.Item1)
                            {
                                // The pending rebuild flag is copied before the reset below, so the
                                // rerun sees the merged request.
                                bool pendingRebuild = mRefreshPending.Item2;
                                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => Refresh(pendingRebuild));
                            }
                            // Cleared after the rerun is scheduled; the rerun itself will mark
                            // itself active again.
                            mRefreshPending = (false, false);
                        }
                    });
                }
            }
            catch
            {
                // Clearing the flag on failure keeps later refreshes from being queued forever.
                // Requests pending at that moment are not rerun here.
                lock (mRefreshLock)
                {
                    mRefreshActive = false;
                }
                throw;
            }
        }

        protected virtual void RefreshSpecialHandler(bool listRebuilt)
        {
        }

        #region Selection

        private T_TOOLDISPLAY mSelectedTool;
        public T_TOOLDISPLAY SelectedTool { get { return mSelectedTool; } set { if (mSelectedTool != value) { mSelectedTool = value; OnPropertyChanged(nameof(SelectedTool)); } } }

        public ICommand EditInstanceCommand { get; }

        protected virtual void EditInstanceCommandExecute(object selectedItem)
        {
            // Default does nothing useful; subclasses that pass supportsEditInstance true are
            // expected to override it.
            Log.Write("Not Implemented");
        }

        #endregion

        #region Filters

        /// <summary>
        /// Filters are only activated if this is set true
        /// </summary>
        public bool SupportsFilters { get; protected set; }

        public string LeftFilterLabel { get; protected set; } = "";
        public string LeftFilterToolTip { get; protected set; } = "";
        private bool mLeftFilterIsActive = false;
        public bool LeftFilterIsActive
        {
            get => mLeftFilterIsActive; set
            {
                // The change hook runs only when the value differs, while the notification is
                // raised on every set.
                if (mLeftFilterIsActive != value)
                {
                    mLeftFilterIsActive = value;
                    OnLeftFilterChanged();
                }
                OnPropertyChanged(nameof(LeftFilterIsActive));
            }
        }

        protected virtual void OnLeftFilterChanged()
        {

        }

        private bool mRightFilterIsVisible = true;
        public string RightFilterLabel { get; protected set; } = "";
        public string RightFilterToolTip { get; protected set; } = "";

        public bool RightFilterIsVisible
        {
            get => mRightFilterIsVisible; set
            {
                // Notifies on every set, even when the value is unchanged.
                mRightFilterIsVisible = value;
                OnPropertyChanged(nameof(RightFilterIsVisible));
            }
        }

        private bool mRightFilterIsActive = false;
        public bool RightFilterIsActive
        {
            get => mRightFilterIsActive; set
            {
                // Same pattern as the left filter: the hook runs only on a real change, and the
                // notification on every set.
                if (mRightFilterIsActive != value)
                {
                    mRightFilterIsActive = value;
                    OnRightFilterChanged();
                }
                OnPropertyChanged(nameof(RightFilterIsActive));
            }
        }

        protected virtual void OnRightFilterChanged()
        {

        }
        #endregion
    }
}
