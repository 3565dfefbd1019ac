/*
 * Code-behind for a paged grid of selectable item buttons. It sets its content's DataContext to
 * itself, so inner bindings resolve against its dependency properties and the plain paging
 * properties, while its own DataContext stays free to hold a MultiItemSelectVM. The page shape is
 * 3 by 2 until load, when it is read from that VM if present. The navigation handlers move Offset
 * by one page. Assigning a new Items collection updates the empty flag and the item count. In
 * single-selection mode any selection change runs the VM's FinishCommand.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.SelectorLists
{
    public partial class MultiItemSelectControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only in OnControlLoaded from the VM's selection mode, and false until then.
        /// </summary>
        private bool mSingleSelectionMode;

        private bool mItemsIsEmpty;
        /// <summary>
        /// Index of the first item on the current page. The Offset setter keeps it at zero or
        /// above.
        /// </summary>
        private int mOffset;

        #region Dependency Properties

        /// <summary>
        /// Runs only when a new non-null ICollection is assigned. Items added later to the same
        /// collection are not counted, and assigning null keeps the previous count and empty flag.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register ("Items", typeof (ICollection), typeof (MultiItemSelectControl), new UIPropertyMetadata(null, (d, e) =>
        {
            if (e.NewValue is ICollection col && d is MultiItemSelectControl control)
            {
                int count = col.Count;
                control.ItemsIsEmpty = count == 0;
                control.CollectionCount = count;
            }
        }));
        public ICollection Items { get => (ICollection) GetValue(ItemsProperty); set => SetValue(ItemsProperty, value); }

        /// <summary>
        /// OnListBoxSelectionChanged reads the selection mode from the VM in the DataContext, not
        /// from this property.
        /// </summary>
        public static readonly DependencyProperty ListBoxSelectionModeProperty = DependencyProperty.Register("ListBoxSelectionMode", typeof(SelectionMode), typeof(MultiItemSelectControl), new UIPropertyMetadata(SelectionMode.Single));
        public SelectionMode ListBoxSelectionMode { get => (SelectionMode) GetValue(ListBoxSelectionModeProperty); set => SetValue(ListBoxSelectionModeProperty, value); }

        /// <summary>
        /// Defaults to the localized "none available" text.
        /// </summary>
        public static readonly DependencyProperty ItemsEmptyTextProperty = DependencyProperty.Register("ItemsEmptyText", typeof (string), typeof (MultiItemSelectControl), new UIPropertyMetadata(GUIStrings.NoneAvailable));
        public string ItemsEmptyText { get => (string) GetValue(ItemsEmptyTextProperty); set => SetValue(ItemsEmptyTextProperty, value); }

        public static readonly DependencyProperty AltCancelTextProperty = DependencyProperty.Register("AltCancelText", typeof (string), typeof (MultiItemSelectControl), new UIPropertyMetadata(null));
        public string AltCancelText { get => (string) GetValue(AltCancelTextProperty); set => SetValue(AltCancelTextProperty, value); }

        public static readonly DependencyProperty SelectAllCommandProperty = DependencyProperty.Register("SelectAllCommand", typeof (ICommand), typeof (MultiItemSelectControl), new UIPropertyMetadata(null));
        public ICommand SelectAllCommand { get => (ICommand) GetValue(SelectAllCommandProperty); set => SetValue(SelectAllCommandProperty, value); }

        public static readonly DependencyProperty ClearAllCommandProperty = DependencyProperty.Register ("ClearAllCommand", typeof (ICommand), typeof (MultiItemSelectControl), new UIPropertyMetadata(null));
        public ICommand ClearAllCommand { get => (ICommand) GetValue(ClearAllCommandProperty); set => SetValue(ClearAllCommandProperty, value); }

        public static readonly DependencyProperty AltCancelCommandProperty = DependencyProperty.Register("AltCancelCommand", typeof(ICommand), typeof(MultiItemSelectControl), new UIPropertyMetadata(null));
        public ICommand AltCancelCommand { get => (ICommand) GetValue(AltCancelCommandProperty); set => SetValue(AltCancelCommandProperty, value); }

        public static readonly DependencyProperty SupportsSelectAllProperty = DependencyProperty.Register("SupportsSelectAll", typeof(bool), typeof(MultiItemSelectControl), new UIPropertyMetadata(false));
        public bool SupportsSelectAll { get => (bool) GetValue(SupportsSelectAllProperty); set => SetValue(SupportsSelectAllProperty, value); }

        public static readonly DependencyProperty SupportsAltCancelProperty = DependencyProperty.Register("SupportsAltCancel", typeof(bool), typeof(MultiItemSelectControl), new UIPropertyMetadata(false));
        public bool SupportsAltCancel { get => (bool) GetValue(SupportsAltCancelProperty); set => SetValue(SupportsAltCancelProperty, value); }

        public static readonly DependencyProperty HorizontalItemTextAlignmentProperty = DependencyProperty.Register("HorizontalItemTextAlignment", typeof(HorizontalAlignment), typeof(MultiItemSelectControl), new UIPropertyMetadata(HorizontalAlignment.Center));
        public HorizontalAlignment HorizontalItemTextAlignment { get => (HorizontalAlignment) GetValue(HorizontalItemTextAlignmentProperty); set => SetValue(HorizontalItemTextAlignmentProperty, value); }

        public static readonly DependencyProperty VerticalItemTextAlignmentProperty = DependencyProperty.Register("VerticalItemTextAlignment", typeof(VerticalAlignment), typeof(MultiItemSelectControl), new UIPropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment VerticalItemTextAlignment { get => (VerticalAlignment) GetValue(VerticalItemTextAlignmentProperty); set => SetValue(VerticalItemTextAlignmentProperty, value); }
        #endregion Dependency Properties

        /// <summary>
        /// The 3 by 2 defaults give a page size of 6 until OnControlLoaded runs. The content only
        /// exists after InitializeComponent, so DataContext is set after it.
        /// </summary>
        public MultiItemSelectControl()
        {
            NumRows = 3;
            NumCols = 2;
            MaxNumberButtons = 6;

            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;

        }

        #region Event Handling Methods
        /// <summary>
        /// The page size is derived from the grid, so 4 rows by 2 columns give 8 buttons per page.
        /// The empty property name notifies every binding at once, because NumRows, NumCols and
        /// MaxNumberButtons raise no notifications themselves.
        /// </summary>
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            //Update the NumRows and MaxNumberButtons based on the DataContext object.
            if (DataContext is MultiItemSelectVM vm)
            {
                NumRows = vm.NumRows;
                NumCols = vm.NumCols;
                mSingleSelectionMode = vm.ListBoxSelectionMode == SelectionMode.Single;
            }
            else
            {
                NumRows = 3;
                NumCols = 2;
                mSingleSelectionMode = false;
            }
            MaxNumberButtons = NumRows * NumCols;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Written by the Items callback and read by OnEndButtonClick; it raises no change
        /// notification.
        /// </summary>
        public int CollectionCount { get; set; }

        public bool ItemsIsEmpty
        {
            get => mItemsIsEmpty;
            private set
            {
                mItemsIsEmpty = value;
                OnPropertyChanged();
            }
        }

        public int NumRows { get; private set; }
        public int NumCols { get; private set; }
        public int MaxNumberButtons { get; private set; }

        /// <summary>
        /// The comparison uses the requested value before clamping, and negative values become 0.
        /// For example, Offset 4 minus a page of 6 gives -2, which becomes 0. There is no upper
        /// bound here, so Offset can exceed the item count.
        /// </summary>
        public int Offset
        {
            get => mOffset;
            set
            {
                if (mOffset != value)
                {
                    mOffset = Math.Max(0, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Moves back one page; the setter stops it at 0.
        /// </summary>
        private void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            Offset -= MaxNumberButtons;
        }

        /// <summary>
        /// Moves forward one page with no check against CollectionCount.
        /// </summary>
        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            Offset += MaxNumberButtons;
        }

        private void OnHomeButtonClick(object sender, RoutedEventArgs e)
        {
            Offset = 0;
        }

        /// <summary>
        /// Integer division finds the start of the last page. With 13 items and 6 per page, (13 -
        /// 1) / 6 = 2, so Offset becomes 12. With 12 items it becomes 6, and with 0 items (-1) / 6
        /// truncates to 0.
        /// </summary>
        private void OnEndButtonClick(object sender, RoutedEventArgs e)
        {
            int lastPage = (CollectionCount - 1) / MaxNumberButtons;
            Offset = lastPage * MaxNumberButtons;
        }

        /// <summary>
        /// In single-selection mode one tap completes the choice by running FinishCommand without a
        /// CanExecute check. In other modes selections simply accumulate.
        /// </summary>
        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSingleSelectionMode)
            {
                if (DataContext is MultiItemSelectVM vm)
                {
                    vm.FinishCommand.Execute(null);
                }
            }
        }

        #endregion Event Handling Methods

        #region Property Changed Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
