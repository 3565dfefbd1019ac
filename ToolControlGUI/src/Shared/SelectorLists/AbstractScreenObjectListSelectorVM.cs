using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// A list of screen objects narrowed by the text typed into its filter box (a part of the
    /// display name, any case). The derived class says what a tap on an item, a return in the
    /// filter box and the clear button do. A read-only selector shows the list and its filter but
    /// runs none of its commands.
    /// </summary>
    public abstract class AbstractScreenObjectListSelectorVM<T> : NotifyPropertyChangedBase, IDisposable where T : class, IScreenObject
    {
        protected readonly IDisplayManagerInfo mInfo;
        protected readonly ObservableCollectionRange<T> mItems;
        private string mFilterText;

        /// <summary>
        /// With an initial id, that item is the current one and its name the filter text.
        /// </summary>
        protected AbstractScreenObjectListSelectorVM(IDisplayManagerInfo info, IEnumerable<T> items, bool isReadOnly, int? initialSelectedId)
        {
            mInfo = info;
            IsReadOnly = isReadOnly;
            mItems = new ObservableCollectionRange<T>(items.ToList());
            ScreenObjectsView = CollectionViewSource.GetDefaultView(mItems);
            ScreenObjectsView.Filter = x => string.IsNullOrEmpty(mFilterText)
                || (((T)x).DisplayName?.IndexOf(mFilterText, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0;

            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => !IsReadOnly && ClearCommandCanExecute(),
                ExecuteDelegate = x => ClearCommandExecute(),
            };
            SelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => !IsReadOnly && x is T,
                ExecuteDelegate = x => SelectedCommandExecute((T)x),
            };
            FilterReturnPressCommand = new AdvancedCommand(info.ErrorHandlerFactory, Location_FilterReturnPress)
            {
                CanExecuteDelegate = x => !IsReadOnly,
                ExecuteDelegate = x => FilterReturnPressExecute(FilterText),
            };

            T initial = initialSelectedId == null ? null : mItems.FirstOrDefault(i => i.Id == initialSelectedId.Value);
            if (initial != null)
            {
                FilterText = initial.DisplayName;
                ScreenObjectsView.MoveCurrentTo(initial);
            }
        }

        public bool IsReadOnly { get; }

        /// <summary>
        /// The items that match FilterText.
        /// </summary>
        public ICollectionView ScreenObjectsView { get; }

        public string FilterText
        {
            get => mFilterText;
            set
            {
                mFilterText = value;
                OnPropertyChanged();
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    ScreenObjectsView.Refresh();
                    return true;
                });
            }
        }

        public ICommand ClearCommand { get; }

        /// <summary>
        /// Takes the tapped item.
        /// </summary>
        public ICommand SelectedCommand { get; }

        public ICommand FilterReturnPressCommand { get; }

        protected virtual void ClearCommandExecute()
        {
            FilterText = null;
        }

        protected virtual bool ClearCommandCanExecute()
        {
            return !string.IsNullOrEmpty(FilterText);
        }

        protected abstract void SelectedCommandExecute(T x);

        protected abstract ConditionLocations Location_FilterReturnPress { get; }

        protected abstract void FilterReturnPressExecute(string filterText);

        public virtual void Dispose()
        {
            ScreenObjectsView.Filter = null;
        }
    }
}
