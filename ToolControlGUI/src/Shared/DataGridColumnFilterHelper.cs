using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Keeps the text filters typed into a grid's column headers, one MultiTermFilter per column
    /// name, and applies them: to items (ApplyFilterDelegate, for a collection view) or as a
    /// DataView row filter (GetRowFilterString). The column name is the DataRowView column or the
    /// item's property path.
    /// </summary>
    public class DataGridColumnFilterHelper : IDisposable
    {
        private readonly Dictionary<string, Action> mClearActions = new Dictionary<string, Action>();

        /// <summary>
        /// Raised whenever a filter changes or all are cleared.
        /// </summary>
        public event Action RefreshFilterEvent;

        public Dictionary<string, MultiTermFilter> ColumnFilters { get; } = new Dictionary<string, MultiTermFilter>();

        public bool IsFiltered => ColumnFilters.Values.Any(f => f.IsActive);

        public void FilterTextUpdated(string filterText, string columnName, Action refreshCallback)
        {
            if (ColumnFilters.TryGetValue(columnName, out MultiTermFilter filter))
            {
                filter.Refresh(filterText);
            }
            else
            {
                ColumnFilters[columnName] = new MultiTermFilter(filterText);
            }
            RefreshFilterEvent?.Invoke();
            refreshCallback?.Invoke();
        }

        /// <summary>
        /// The action puts the column's filter control back to its default when all filters are
        /// cleared.
        /// </summary>
        public void UpdateClearAction(string columnName, Action clearAction)
        {
            mClearActions[columnName] = clearAction;
        }

        public void ClearAllFilters()
        {
            foreach (Action clearAction in mClearActions.Values.ToList())
            {
                clearAction?.Invoke();
            }
            ColumnFilters.Clear();
            RefreshFilterEvent?.Invoke();
        }

        /// <summary>
        /// True when the item matches every active column filter.
        /// </summary>
        public bool ApplyFilterDelegate(object item)
        {
            return ColumnFilters.Where(cf => cf.Value.IsActive).All(cf => cf.Value.IsMatch(GetColumnText(item, cf.Key)));
        }

        private static string GetColumnText(object item, string columnName)
        {
            object value = item;
            if (item is DataRowView rowView)
            {
                value = rowView.Row.Table.Columns.Contains(columnName) ? rowView[columnName] : null;
            }
            else
            {
                foreach (string propertyName in columnName.Split('.'))
                {
                    value = value?.GetType().GetProperty(propertyName)?.GetValue(value);
                }
            }
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        /// <summary>
        /// The active filters as a DataView.RowFilter expression; empty when none is active.
        /// </summary>
        public string GetRowFilterString()
        {
            return string.Join(" AND ", ColumnFilters.Where(cf => cf.Value.IsActive).Select(cf =>
                "(" + string.Join(" OR ", cf.Value.SplitFilter.Select(andTerms =>
                    "(" + string.Join(" AND ", andTerms.Select(term =>
                        $"CONVERT([{cf.Key.Replace("]", "\\]")}], 'System.String') LIKE '%{EscapeLikeValue(term.Trim())}%'")) + ")")) + ")"));
        }

        private static string EscapeLikeValue(string value)
        {
            var escaped = new System.Text.StringBuilder();
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    escaped.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    escaped.Append("''");
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }

        public void Dispose()
        {
            mClearActions.Clear();
            RefreshFilterEvent = null;
        }
    }
}
