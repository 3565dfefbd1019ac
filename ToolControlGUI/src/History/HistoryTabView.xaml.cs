/*
 * Code-behind for the history tab. It keeps the selected row visible after a sort, and saves and
 * restores the split between the image row and the event grid row as the image expander collapses
 * and expands. It also gives the view model a delegate that reads the grid's column widths.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.History
{
    public partial class HistoryTabView : UserControl
    {
        private double mTotalHeight = -1;

        private GridLength mImageRowHeight;
        private GridLength mEventGridRowHeight;

        public HistoryTabView()
        {
            InitializeComponent();
        }

        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // The sort is not yet applied when Sorting fires, so the scroll waits for the next
            // layout pass.
            PrimaryDataGrid.LayoutUpdated += OnPostSortLayoutUpdated;
        }

        private void OnPostSortLayoutUpdated(object sender, EventArgs e)
        {
            // The handler unhooks itself first, so one sort causes one scroll rather than one per
            // later layout pass.
            PrimaryDataGrid.LayoutUpdated -= OnPostSortLayoutUpdated;

            object currentItem = PrimaryDataGrid.SelectedItem;
            if (currentItem != null)
            {
                PrimaryDataGrid.ScrollIntoView(currentItem);
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            mImageRowHeight = ImageRow.Height;
            mEventGridRowHeight = EventDataGridRow.Height;

            mTotalHeight = HistoryTabGrid.ActualHeight;

            ImageRow.Height = new GridLength(1, GridUnitType.Auto);
            ArchiveImageGridsplitter.IsEnabled = false;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            ArchiveImageGridsplitter.IsEnabled = true;

            // Saved heights are restored only when the grid still has the height it had at
            // collapse. Otherwise both rows get an equal 1* share. This includes an expand before
            // any collapse, when mTotalHeight is still -1.
            if (mTotalHeight == HistoryTabGrid.ActualHeight)
            {
                ImageRow.Height = mImageRowHeight;
                EventDataGridRow.Height = mEventGridRowHeight;
            }
            else
            {
                ImageRow.Height = new GridLength(1, GridUnitType.Star);
                EventDataGridRow.Height = new GridLength(1, GridUnitType.Star);
            }
        }

        private void PrimaryDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as HistoryVM).ColumnWidthsGetter = new Func<System.Collections.Generic.List<double>>(GetColumnWidth);
        }

        /// <summary>
        /// The widths of the grid's columns, in the order of the view model's visible columns.
        /// </summary>
        private System.Collections.Generic.List<double> GetColumnWidth()
        {
            return PrimaryDataGrid.Columns.Select(c => c.ActualWidth).ToList();
        }
    }
}
