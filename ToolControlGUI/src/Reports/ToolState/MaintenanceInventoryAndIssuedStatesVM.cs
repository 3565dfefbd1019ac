/*
 * Three concrete tool-state tabs, one per report type, each choosing which nodes of the freshly
 * built report tree are offered as filters. Nodes are looked up by column header, some by raw
 * numeric value, and First throws if a header is absent. The issued-states tab also handles one
 * hot-link type: it clears filters without refreshing, stores the link and rebuilds, and during
 * that rebuild its PresetFilters selects a state item and the linked category.
 */
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ToolState
{
    public class MaintenanceStatesVM : AbstractToolStatesVM
    {
        public MaintenanceStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolMaintenanceStates)
        {
        }

        /// <summary>
        /// The category and start-state filters come from the children of the location option node;
        /// the start-state node gets a date-time filter with ReportInterval 0 and starts
        /// unselected.
        /// </summary>
        protected override System.Collections.Generic.List<ToolControlReports.Nodes.ReportTreeNode> GetFilterNodes()
        {
            var filterLocation = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.OPTION_LOCATION);
            var categories = filterLocation.Children.First(x => x.ColumnHeader==ReportHeadersEnum.Category);
            var maintStates = filterLocation.Children.First(x => x.ColumnHeader == ReportHeadersEnum.START_STATE);
            maintStates.FilterInfo = new ToolControlReports.Nodes.ReportDateTimeFilter(true, false) { ReportInterval = 0 };

            maintStates.FilterSelected = false;

            return new System.Collections.Generic.List<ToolControlReports.Nodes.ReportTreeNode>()
            {
                categories,
                maintStates,
            };
        }
    }

    public class ToolInventoryStatesVM : AbstractToolStatesVM
    {
        public ToolInventoryStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolInventoryStates)
        {
        }

        protected override System.Collections.Generic.List<ToolControlReports.Nodes.ReportTreeNode> GetFilterNodes()
        {
            // Offers only the tool-state child of the tool option node.
            var toolStates = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.OPTION_TOOL).Children.First(x => x.ColumnHeader == ReportHeadersEnum.TOOL_STATE);
        
            return new System.Collections.Generic.List<ToolControlReports.Nodes.ReportTreeNode>()
            {
                toolStates
            };
        }
    }

    public class ToolIssuedStatesVM : AbstractToolStatesVM
    {
        public ToolIssuedStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolIssuedStates)
        {
        }

        protected override System.Collections.Generic.List<ToolControlReports.Nodes.ReportTreeNode> GetFilterNodes()
        {
            // Gathers eight nodes, one from under the tool filter node, one from under options and
            // the rest direct children of the root; the list order is the order FilterNodes
            // yields.
            var categories = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TOOL_FILTER).Children.First(x => (int)x.ColumnHeader == 192);
            var designation = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.SERIAL_NUMBER);
            var historyOption = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.OPTIONS).Children.First(x => x.ColumnHeader == ReportHeadersEnum.OPTIONS_HISTORY);
            var employeeName = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.EMPLOYEE_NAME);
            var workCenter = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.WORKCENTER_NAME);
            var stateDateTime = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.STATE_DATETIME);
            var stateType = mCurrentReport.RootNode.Children.First(x => (int)x.ColumnHeader == 181);
            var toolCategories = mCurrentReport.RootNode.Children.First(x => (int)x.ColumnHeader == 217);
            // The tool-categories column is marked selected before the node is offered.
            toolCategories.ColumnSelected = true;
            return new System.Collections.Generic.List<ToolControlReports.Nodes.ReportTreeNode>()
            {
                categories,
                designation,
                historyOption,
                toolCategories,
                employeeName,
                workCenter,
                stateDateTime,
                stateType,
            };
        }

        /// <summary>
        /// Runs during RemakeReport after FilterNodes holds the new nodes, and only for the
        /// managed-out hot link. It selects the state filter and toggles its item with Id 1, then
        /// selects the category filter and toggles the category whose Id matches the hot link's Id;
        /// if none matches, the category filter is left alone.
        /// </summary>
        public override void PresetFilters()
        {
            if(mHotLinkInfo?.Type == HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut)
            {
                var stateTypes = FilterNodes.FirstOrDefault(x =>(int)x.ColumnHeader==181);
                if(stateTypes != null && stateTypes.FilterInfo is ToolControlReports.Nodes.ReportListFilter lf)
                {
                    stateTypes.FilterSelected = true;
                    // First is used here, so the state list must contain an item with Id 1.
                    lf.ToggleItem(lf.Items.First(x => x.Id == 1), invokeCallback: true);
                }
                var categories = FilterNodes.FirstOrDefault(x => (int)x.ColumnHeader == 192);
                if (categories != null && categories.FilterInfo is ToolControlReports.Nodes.ReportListFilter lf1)
                {
                    var selCat = lf1.Items.FirstOrDefault(x => (x.Id == mHotLinkInfo.Id));
                    if (selCat != null)
                    {
                        categories.FilterSelected = true;
                        lf1.ToggleItem(selCat, invokeCallback: true);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: ClearFilters(true) drops any previous link without a rebuild of its own,
        /// and the new link is stored before RequestReportRebuild so PresetFilters can read it on
        /// the throttled action. Only then is the sub-tab flagged; other hot-link types are
        /// ignored.
        /// </summary>
        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            if(hotLink.Type == HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut)
            {
                ClearFilters(true);
                mHotLinkInfo = hotLink;
                RequestReportRebuild();
                SubTabSelected = true;
            }
        }
    }
}
