using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// Overlay that shows items as pages of NumRows x NumCols buttons (MultiItemSelectControl) and
    /// hands the chosen items' screen objects to the callback. With one selection, a tap finishes
    /// the overlay; with several, FinishCommand does. Cancel hands null, the alternative cancel an
    /// empty list.
    /// </summary>
    public class MultiItemSelectVM : AbstractOverlayVM
    {
        private readonly Action<List<IScreenObject>> mCallback;
        private ObservableCollectionRange<SelectableScreenObject> mItems;

        public MultiItemSelectVM(IDisplayManagerInfo info, string userPrompt, IEnumerable<SelectableScreenObject> items, Action<List<IScreenObject>> callback,
            bool allowCancel = false, bool isMultiSelect = false, bool supportsAltCancel = false, int numRows = 4, int numCols = 2, bool supportsSelectAll = false,
            string noItemsToFilterText = null, HorizontalAlignment horizontalItemTextAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalItemTextAlignment = VerticalAlignment.Center)
            : base(info)
        {
            mCallback = callback;
            UserPrompt = userPrompt;
            mItems = new ObservableCollectionRange<SelectableScreenObject>(items.ToList());
            AllowCancel = allowCancel;
            ListBoxSelectionMode = isMultiSelect ? SelectionMode.Multiple : SelectionMode.Single;
            SupportsAltCancel = supportsAltCancel;
            NumRows = numRows;
            NumCols = numCols;
            SupportsSelectAll = supportsSelectAll;
            ItemsEmptyText = noItemsToFilterText ?? GUIStrings.NoneAvailable;
            HorizontalItemTextAlignment = horizontalItemTextAlignment;
            VerticalItemTextAlignment = verticalItemTextAlignment;

            FinishCommand = MakeCommand(x => Finish(Items.Where(i => i.IsSelected).Select(i => i.WrappedScreenObject).ToList()));
            CancelCommand = MakeCommand(x => Finish(null));
            AltCancelCommand = MakeCommand(x => Finish(new List<IScreenObject>()));
            SelectAllCommand = MakeCommand(x => SetAllSelected(true));
            ClearAllCommand = MakeCommand(x => SetAllSelected(false));
        }

        private ICommand MakeCommand(Action<object> execute)
        {
            return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => !IsFinished,
                ExecuteDelegate = execute,
            };
        }

        public string UserPrompt { get; }

        public ObservableCollectionRange<SelectableScreenObject> Items
        {
            get => mItems;
            protected set => mItems = value;
        }

        public bool AllowCancel { get; }

        public SelectionMode ListBoxSelectionMode { get; }

        public bool SupportsAltCancel { get; }

        public bool SupportsSelectAll { get; }

        public int NumRows { get; }

        public int NumCols { get; }

        public string ItemsEmptyText { get; }

        public HorizontalAlignment HorizontalItemTextAlignment { get; }

        public VerticalAlignment VerticalItemTextAlignment { get; }

        public ICommand FinishCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand AltCancelCommand { get; }

        public ICommand SelectAllCommand { get; }

        public ICommand ClearAllCommand { get; }

        private void SetAllSelected(bool isSelected)
        {
            foreach (SelectableScreenObject item in Items.ToList())
            {
                item.IsSelected = isSelected;
            }
        }

        private void Finish(List<IScreenObject> selected)
        {
            FinishType = selected == null ? OverlayFinishTypes.Cancelled : OverlayFinishTypes.Accepted;
            OnFinished();
            mCallback?.Invoke(selected);
        }
    }
}
