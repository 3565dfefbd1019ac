/*
 * Specialises the tool-state view model for the in-process report type. It supplies the filter
 * nodes taken from the current report's node tree.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ToolState
{
    public class InProcessStatesVM : AbstractToolStatesVM
    {
        public InProcessStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolStateInProcess) { }
        
        /// <summary>
        /// Each lookup uses First, so the tree must contain every listed header; otherwise an
        /// InvalidOperationException is thrown. Dates and Locations are returned as the top-level
        /// nodes themselves. The other four are a specific child under their category, such as
        /// ReportLevelAll under Level or ReportLevel4B under TimeCategories. The list keeps this
        /// fixed order.
        /// </summary>
        protected override List<ReportTreeNode> GetFilterNodes()
        {
            ReportTreeNode dates = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.Dates);
            ReportTreeNode locations = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.Locations);
            ReportTreeNode status = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.Level).Children.First(x => x.ColumnHeader == ReportHeadersEnum.ReportLevelAll);
            ReportTreeNode sources = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.Source).Children.First(x => x.ColumnHeader == ReportHeadersEnum.SourceSystem);
            ReportTreeNode timeCategories = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TimeCategories).Children.First(x => x.ColumnHeader == ReportHeadersEnum.ReportLevel4B);
            ReportTreeNode customerOwnEquip = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.CustomerOwnedEquipment).Children.First(x => x.ColumnHeader == ReportHeadersEnum.CustomerOwnedEquipmentAll);

            return new List<ReportTreeNode>() { dates, locations, status, sources, timeCategories, customerOwnEquip };
        }
    }
}
