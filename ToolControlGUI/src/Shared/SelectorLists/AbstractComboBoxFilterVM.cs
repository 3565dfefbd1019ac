using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// A pick list of screen objects from the local database, from which the user selects some.
    /// The list is loaded when the filter is made and kept current through the update event the
    /// derived class names. A selection by the user marks the filter changed and calls the changed
    /// callback; Preselect and Clear, which load a record's saved selection, do not.
    /// </summary>
    public abstract class AbstractComboBoxFilterVM : NotifyPropertyChangedBase
    {
        protected readonly IDisplayManagerInfo mInfo;
        protected readonly bool mIncludeDeactivated;
        private readonly Action mChanged;
        private readonly Func<IScreenObject, bool> mEmployeeSecurityFilter;
        private bool mIsChanged;

        /// <summary>
        /// employeeSecurityFilter, when given, limits the list to the items it accepts.
        /// </summary>
        protected AbstractComboBoxFilterVM(IDisplayManagerInfo info, Action changed, CompositePresentationEvent<int> eventToSubscribeTo = null,
            Func<IScreenObject, bool> employeeSecurityFilter = null, bool includeDeactivated = false, bool filterByOosEmployee = false)
        {
            mInfo = info;
            mChanged = changed;
            mEmployeeSecurityFilter = employeeSecurityFilter;
            mIncludeDeactivated = includeDeactivated;

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => x is IScreenObject,
                ExecuteDelegate = x => ToggleSelection((IScreenObject)x),
            };

            RefreshItems();
            eventToSubscribeTo?.Subscribe(OnItemUpdated);
        }

        protected abstract IEnumerable<IScreenObject> GetAllItems();

        /// <summary>
        /// Returns null when the item is gone or no longer belongs in the list.
        /// </summary>
        protected abstract IScreenObject GetUpdatedItem(int itemId);

        public ObservableCollectionRange<IScreenObject> Items { get; } = new ObservableCollectionRange<IScreenObject>();

        public ObservableCollectionRange<IScreenObject> SelectedItems { get; } = new ObservableCollectionRange<IScreenObject>();

        /// <summary>
        /// True once the user has changed the selection since the last Clear or Preselect.
        /// </summary>
        public bool IsChanged
        {
            get => mIsChanged;
            private set
            {
                mIsChanged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Takes an item of Items; selects it, or unselects it when it is selected.
        /// </summary>
        public ICommand SelectCommand { get; }

        /// <summary>
        /// Selects the items with the given ids without marking the filter changed, unless
        /// raiseChanged is set.
        /// </summary>
        public void Preselect(IEnumerable<int> itemIds, bool raiseChanged)
        {
            var ids = new HashSet<int>(itemIds ?? Enumerable.Empty<int>());
            SelectedItems.ClearAndAddRange(Items.Where(i => ids.Contains(i.Id)).ToList());
            if (raiseChanged)
            {
                OnSelectionChanged();
            }
            else
            {
                IsChanged = false;
            }
        }

        /// <summary>
        /// Empties the selection; the filter counts as unchanged afterwards.
        /// </summary>
        public void Clear()
        {
            SelectedItems.Clear();
            IsChanged = false;
        }

        public void ToggleSelection(IScreenObject item)
        {
            var selected = SelectedItems.FirstOrDefault(i => i.Id == item.Id);
            if (selected != null)
            {
                SelectedItems.Remove(selected);
            }
            else
            {
                SelectedItems.Add(item);
            }
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            IsChanged = true;
            mChanged?.Invoke();
        }

        private void RefreshItems()
        {
            Items.ClearAndAddRange(GetAllItems().Where(IsAllowed).ToList());
        }

        private bool IsAllowed(IScreenObject item)
        {
            return item != null && (mEmployeeSecurityFilter == null || mEmployeeSecurityFilter(item));
        }

        /// <summary>
        /// Replaces the updated item in the list and in the selection, or drops it from both when
        /// it no longer belongs.
        /// </summary>
        private void OnItemUpdated(int itemId)
        {
            IScreenObject updated = GetUpdatedItem(itemId);
            if (!IsAllowed(updated))
            {
                updated = null;
            }

            Replace(Items, itemId, updated, true);
            Replace(SelectedItems, itemId, updated, false);
        }

        private static void Replace(ObservableCollectionRange<IScreenObject> collection, int itemId, IScreenObject updated, bool addIfMissing)
        {
            var old = collection.FirstOrDefault(i => i.Id == itemId);
            if (old != null)
            {
                collection.Remove(old);
            }
            if (updated != null && (old != null || addIfMissing))
            {
                collection.Add(updated);
            }
        }
    }
}
