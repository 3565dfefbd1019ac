/*
 * Lets a DataGrid's columns be driven by a bindable collection of CustomColumnInfo through the
 * BindableColumns attached property. When the property changes, the grid's columns are rebuilt
 * from the new collection. A handler is then subscribed to that collection's CollectionChanged, so
 * later adds, removes, moves and replacements are mirrored onto the grid. The handler is kept per
 * grid in a private attached property, so it can be unsubscribed from the old collection when
 * another one is assigned.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem;

namespace ToolControlGUI.WpfResources
{
    public class DataGridColumnsBehavior
    {
        public static readonly DependencyProperty BindableColumnsProperty = DependencyProperty.RegisterAttached("BindableColumns", typeof(ObservableCollectionRange<CustomColumnInfo>), typeof(DataGridColumnsBehavior), new UIPropertyMetadata(null, BindableColumnsPropertyChanged));

        /// <summary>
        /// Stores the subscribed handler on the grid itself; without it, the old collection would
        /// keep updating this grid after being replaced.
        /// </summary>
        private static readonly DependencyProperty ColumnsHandlerProperty = DependencyProperty.RegisterAttached("ColumnsHandler", typeof(NotifyCollectionChangedEventHandler), typeof(DataGridColumnsBehavior), new PropertyMetadata(null));

        private static void BindableColumnsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var DataGrid = source as DataGrid;
            if (DataGrid is null)
            {
                // Setting the property on anything other than a DataGrid throws.
                throw new System.Exception("Source must be datagrid");
            }

            // Existing columns are dropped in every case, so assigning null leaves the grid with
            // no columns.
            DataGrid.Columns.Clear();
            var OldValue = e.OldValue as ObservableCollectionRange<CustomColumnInfo>;
            var OldHandler = DataGrid.GetValue(ColumnsHandlerProperty) as NotifyCollectionChangedEventHandler;
            if (OldValue != null && OldHandler != null)
            {
                OldValue.CollectionChanged -= OldHandler;
            }
            DataGrid.ClearValue(ColumnsHandlerProperty);
            var NewValue = e.NewValue as ObservableCollectionRange<CustomColumnInfo>;
            if (NewValue is null)
            {
                return;
            }

            foreach(var column in NewValue)
            {
                DataGrid.Columns.Add(column.ConstructColumn());
            }

            // The lambda captures this grid, which is how the static OnCollectionChanged knows
            // which grid to update.
            NotifyCollectionChangedEventHandler Handler = (sender, e2) =>
            {
                OnCollectionChanged(sender, e2, DataGrid);
            };
            DataGrid.SetValue(ColumnsHandlerProperty, Handler);
            NewValue.CollectionChanged += Handler;
        }

        private static void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, DataGrid DataGrid)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                DataGrid.Columns.Clear();
                // Only the items carried in NewItems are rebuilt; if the event carries none, the
                // grid is left empty.
                if (e.NewItems != null)
                    foreach (CustomColumnInfo info in e.NewItems)
                        DataGrid.Columns.Add(info.ConstructColumn());
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (CustomColumnInfo info in e.NewItems)
                    DataGrid.Columns.Add(info.ConstructColumn());
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                // Moves a single column, matching a single-item move in the collection.
                DataGrid.Columns.Move(e.OldStartingIndex, e.NewStartingIndex);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (CustomColumnInfo info in e.OldItems)
                {
                    // Columns are matched by header text, so with duplicate headers the first
                    // matching column is removed; an item with no matching column is ignored.
                    var column = DataGrid.Columns.FirstOrDefault(dgc => dgc.Header as string == info.Header);
                    if (column != null)
                        DataGrid.Columns.Remove(column);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first new item is used, and its column replaces the one at
                // NewStartingIndex.
                DataGrid.Columns[e.NewStartingIndex] = (e.NewItems[0] as CustomColumnInfo).ConstructColumn();
            }
        }


        public static void SetBindableColumns(DependencyObject element, ObservableCollectionRange<CustomColumnInfo> value)
        {
            element.SetValue(BindableColumnsProperty, value);
        }
        public static ObservableCollectionRange<CustomColumnInfo> GetBindableColumns(DependencyObject element)
        {
            return (ObservableCollectionRange<CustomColumnInfo>)element.GetValue(BindableColumnsProperty);
        }

    }
}
