/*
 * Describes one DataGrid column by header text and binding path, and builds a read-only text
 * column from it, optionally with a filtering header template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources
{
    public class CustomColumnInfo
    {
        protected BindingMode mBindingMode;
        protected bool mEnableFilter;

        public string Header { get; }
        public string BindingTarget { get; }

        /// <summary>
        /// The default OneTime mode reads each cell value once, so later changes on the row objects
        /// are not shown.
        /// </summary>
        public CustomColumnInfo(string header, string binding, bool enableFilter = true, BindingMode bindingMode=BindingMode.OneTime)
        {
            Header = header;
            BindingTarget = binding;
            mBindingMode = bindingMode;
            mEnableFilter = enableFilter;
        }


        /// <summary>
        /// Virtual so that derived types can build other kinds of column. Both styles come from
        /// application resources, and FindResource throws if a key is missing.
        /// </summary>
        public virtual DataGridColumn ConstructColumn()
        {
            var column = new DataGridTextColumn()
            {
                Header = Header,
                Binding = new Binding(BindingTarget) { Mode = mBindingMode },
                ElementStyle = Application.Current.FindResource("AdminDataGridColumnBaseStyle") as Style,
                IsReadOnly = true
            };

            if (mEnableFilter)
                column.HeaderTemplate = Application.Current.FindResource("DataGridColumnHeaderFilterTemplate") as DataTemplate;

            return column;
        }

    }
}
