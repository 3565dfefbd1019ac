/*
 * Keeps a keyed set of active predicates, which CombinedFilters ANDs together, and shows the
 * caller's filter candidates through a view that lists only those whose IsActive is true.
 * AddFilter and RemoveFilter update the predicate set, invoke the caller's changed callback and
 * refresh the view on the UI thread once SetAvailableFilters has built it. The toggle command
 * either runs the single candidate's modify command or flips ShowAvailableFilters.
 */
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class FilterManager : NotifyPropertyChangedBase, IFilterManager
    {
        /// <summary>
        /// One predicate per key, so adding an existing key replaces its predicate; an empty
        /// dictionary makes CombinedFilters accept every item.
        /// </summary>
        private readonly Dictionary<FilterKeys, Func<object, bool>> mActiveFilters = new Dictionary<FilterKeys, Func<object, bool>>();
        private CollectionViewSource mActiveFilterViewSource = null;
        private readonly Action mFilterChangedCallback;
        private bool mShowAvailableFilters = false;

        public FilterManager(IDisplayManagerInfo info, Action filterChangedCallback, ConditionLocations filterToggleCommandLocation)
        {
            mFilterChangedCallback = filterChangedCallback;

            ShowAllFiltersToggleCommand = new AdvancedCommand(info.ErrorHandlerFactory, filterToggleCommandLocation, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => ShowAllFiltersToggleCommandExecute()
            };
        }

        public void SetAvailableFilters(List<AbstractFilterCandidate> availableFilters)
        {
            AvailableFilters = availableFilters;
            // AvailableFilters is set before the UI-thread call, while the view source and its
            // view are built inside it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mActiveFilterViewSource = new CollectionViewSource() { Source = AvailableFilters };
                ActiveFilterView = mActiveFilterViewSource.View;
                // Inactive candidates stay in AvailableFilters but are hidden from
                // ActiveFilterView by this predicate.
                ActiveFilterView.Filter = ActiveViewFilter;

                OnPropertyChanged(nameof(AvailableFilters));
            });
        }

        public bool CombinedFilters(object item)
        {
            // All over an empty set is true, so with no filters every item passes; with filters
            // under two keys, an item must satisfy both predicates.
            return mActiveFilters.All(af => af.Value(item));
        }

        public List<AbstractFilterCandidate> AvailableFilters { get; private set; }  //The list of filter options that we can add to the manager
        public ICollectionView ActiveFilterView { get; private set; }                //The list of filters that are being applied now
        public ICommand ShowAllFiltersToggleCommand { get; }
        public bool ShowAvailableFilters
        {
            get => mShowAvailableFilters;
            set
            {
                if (mShowAvailableFilters != value)
                {
                    mShowAvailableFilters = value;
                    OnPropertyChanged(nameof(ShowAvailableFilters));
                }
            }
        }

        /// <summary>
        /// Adds a filter to the FilterManager that will be applied.
        /// </summary>
        /// <param name="key">The type of data being filtered.</param>
        /// <param name="filter">A function that returns whether the input item should be filtered out or not.
        ///                      IEnumerable.Where()'s filter convention is used.</param>
        public void AddFilter(FilterKeys key, Func<object, bool> filter)
        {
            // Removing first lets a key be re-added, since Dictionary.Add alone would throw on a
            // duplicate key.
            mActiveFilters.Remove(key);
            mActiveFilters.Add(key, filter);
            mFilterChangedCallback?.Invoke();
            var view = ActiveFilterView;
            // ActiveFilterView stays null until SetAvailableFilters has run, so no refresh happens
            // before then.
            if (view != null)
                BaseThreadHelper.RefreshOnUIThread(view, true, null);
        }

        public void RemoveFilter(FilterKeys key)
        {
            // Removing an absent key does nothing, but the callback and refresh still run.
            mActiveFilters.Remove(key);
            mFilterChangedCallback?.Invoke();
            var view = ActiveFilterView;
            if (view != null)
                BaseThreadHelper.RefreshOnUIThread(view, true, null);
        }

        private bool ActiveViewFilter(object item)
        {
            // Anything that is not a filter candidate is hidden.
            return (item as AbstractFilterCandidate)?.IsActive ?? false;
        }

        private void ShowAllFiltersToggleCommandExecute()
        {
            // Needs SetAvailableFilters to have run first, because AvailableFilters is null until
            // then; with zero or several candidates the panel visibility is toggled instead.
            if (AvailableFilters.Count == 1)
            {
                // If there is only one filter, just pop its value selection filter window
                AvailableFilters[0].ModifyCommand.Execute(null);
            }
            else
                ShowAvailableFilters = !ShowAvailableFilters;
        }
    }
}
