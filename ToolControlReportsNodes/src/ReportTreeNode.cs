using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// One node of a report's tree: a column of the report (shown when ColumnSelected) that may
    /// carry a filter (applied when FilterSelected), with the columns under it as Children. The
    /// root has no column of its own. The tree is what a custom report saves, so each node keeps
    /// its parent by reference in the saved data.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ReportTreeNode
    {
        #region Constructors

        /// <summary>
        /// The root of a tree.
        /// </summary>
        public ReportTreeNode()
        {
            Children = new ObservableCollectionRange<ReportTreeNode>();
        }

        /// <summary>
        /// A node under parent; the caller adds it to the parent's Children. display selects the
        /// column, width is its width in the printed report (inches).
        /// </summary>
        public ReportTreeNode(ReportTreeNode parent, ReportHeadersEnum columnHeader, bool display = true, float width = 1f,
            ReportFilterInfo filterInfo = null, bool usableInReport = true) : this()
        {
            Parent = parent;
            ColumnHeader = columnHeader;
            ColumnSelected = display;
            Width = width;
            FilterInfo = filterInfo;
            UsableInReport = usableInReport;
        }

        #endregion

        #region Properties

        [DataMember]
        public ReportTreeNode Parent { get; set; }

        [DataMember]
        public ReportHeadersEnum ColumnHeader { get; set; }

        [DataMember]
        public bool ColumnSelected { get; set; }

        [DataMember]
        public float Width { get; set; }

        [DataMember]
        public ReportFilterInfo FilterInfo { get; set; }

        [DataMember]
        public bool FilterSelected { get; set; }

        /// <summary>
        /// A node that is not usable in the report keeps its filter out of the report's query.
        /// </summary>
        [DataMember]
        public bool UsableInReport { get; set; }

        [DataMember]
        public ObservableCollectionRange<ReportTreeNode> Children { get; set; }

        /// <summary>
        /// Clears the node's filter and deselects it.
        /// </summary>
        public ICommand ClearFilterCommand => new SimpleCommand
        {
            ExecuteDelegate = x =>
            {
                FilterInfo?.ClearFilter();
                FilterSelected = false;
            }
        };

        /// <summary>
        /// The node's filter as shown to the user ("Employee = A, B"), or null when it filters
        /// nothing.
        /// </summary>
        public string FilteredByString => FilterInfo?.GetFilterByString(new ReportHeader(ColumnHeader, Width).GetLocalizedName());

        #endregion

        /// <summary>
        /// When the user changes the node's filter, the node is selected as a filter while the
        /// filter selects anything, and callback is told so.
        /// </summary>
        public void SetIsChangedCallback(Action<bool> callback)
        {
            if (FilterInfo != null)
            {
                FilterInfo.OnIsChangedCallback = isSelected =>
                {
                    FilterSelected = isSelected;
                    callback(isSelected);
                };
            }
        }

        /// <summary>
        /// The selected filters of the tree under this node and the additional ones, as in
        /// FormatHelper.FilteredByFormattedGetter; null when there is none.
        /// </summary>
        public string FilteredByFormattedGetter(List<string> additionalFilters, bool multiLine)
        {
            return FormatHelper.FilteredByFormatted(GetFilteredByStrings().Concat(additionalFilters ?? new List<string>()), multiLine);
        }

        internal IEnumerable<string> GetFilteredByStrings()
        {
            return GetDescendants().Where(n => n.FilterSelected).Select(n => n.FilteredByString).Where(s => s != null);
        }

        /// <summary>
        /// The nodes under this one, each before its own children, in the order of Children.
        /// </summary>
        internal IEnumerable<ReportTreeNode> GetDescendants()
        {
            return Children.SelectMany(c => new[] { c }.Concat(c.GetDescendants()));
        }
    }
}
