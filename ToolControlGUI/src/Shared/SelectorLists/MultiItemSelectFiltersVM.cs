/*
 * Adds a text filter to the item picker. It keeps the original items, creates a FilterManager that
 * calls FilterChanged, and registers one EmployeeTextFilter. Each filter change rebuilds Items
 * from the original items that pass CombinedFilters and raises PropertyChanged for Items. The base
 * receives false for two of its flags, and the grid defaults to 4 by 2.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Employees.Filters;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    public class MultiItemSelectFiltersVM : MultiItemSelectVM
    {
        public FilterManager UserFilterManager { get; }

        /// <summary>
        /// The same sequence is enumerated again on every filter change, so a lazy sequence is
        /// re-evaluated each time.
        /// </summary>
        private readonly IEnumerable<SelectableScreenObject> mUnfilteredItems;

        public MultiItemSelectFiltersVM(IDisplayManagerInfo info, string userPrompt, IEnumerable<SelectableScreenObject> items, System.Action<List<IScreenObject>> callback,
                                        ConditionLocations toggleFilterLocation, bool allowCancel = false, int numRows = 4, int numCols = 2, string noItemsToFilterText = null) :
            base(info, userPrompt, items, callback, allowCancel, false, false, numRows, numCols, noItemsToFilterText: noItemsToFilterText)
        {
            UserFilterManager = new FilterManager(info, FilterChanged, toggleFilterLocation);

            mUnfilteredItems = items;

            SetAvailableFilters();
        }

        private void SetAvailableFilters()
        {
            // The list given to the manager contains only the text filter.
            UserFilterManager.SetAvailableFilters(new List<AbstractFilterCandidate>() {new EmployeeTextFilter(UserFilterManager, Info, false)});
        }

        private void FilterChanged()
        {
            // A new collection replaces Items on each change instead of editing the old one, so
            // consumers bound to Items see a new instance.
            Items = new ObservableCollectionRange<SelectableScreenObject>(mUnfilteredItems.Where(i => UserFilterManager.CombinedFilters(i)).ToList());
            OnPropertyChanged(nameof(Items));
        }
    }
}
