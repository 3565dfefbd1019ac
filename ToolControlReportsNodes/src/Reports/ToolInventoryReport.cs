using System.Collections.Generic;
using ToolControlDatabase;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The tools whose home is the request's location or a location under it: what each is, where
    /// it is kept, to whom it is issued and its statuses. The tool states tab's inventory states
    /// are the same rows, filtered by the tools' states.
    /// </summary>
    public class ToolInventoryReport : AbstractTableReport
    {
        /// <summary>
        /// Without a tree the report shows the tools with their place and issue, and can be
        /// filtered by the employee they are issued to and by the time they were issued; the
        /// inventory states also by the tools' states.
        /// </summary>
        public ToolInventoryReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), CreateColumns())
        {
        }

        /// <summary>
        /// IssuedTools is "it", as the list filter of groups names it.
        /// </summary>
        protected override string FromClause => ToolFromClause + @"
                LEFT JOIN Pockets p ON p.ID = t.PocketID
                LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                LEFT JOIN Employees e ON e.ID = it.EmployeeID";

        protected override string LocationFilter => InLocation("t.HomeLocationID");

        protected override string OrderBy => "t.ID";

        protected override string DeactivatedColumn => "t.Deactivated";

        /// <summary>
        /// Made with the report, as the statuses' SQL depends on the database engine.
        /// </summary>
        private static Dictionary<ReportHeadersEnum, string> CreateColumns()
        {
            return new Dictionary<ReportHeadersEnum, string>(ToolColumns)
            {
                { ReportHeadersEnum.ToolNumber, "t.ID" },
                { ReportHeadersEnum.ToolHomeLocationID, "t.HomeLocationID" },
                { ReportHeadersEnum.ParentToolStorageLocation, "(SELECT pl.Name FROM LocationsClosure lc INNER JOIN Locations pl ON pl.ID = lc.Ancestor WHERE lc.Descendant = t.HomeLocationID AND lc.Depth = 1)" },
                { ReportHeadersEnum.Drawer, "p.Drawer" },
                { ReportHeadersEnum.DrawerViewAndNumber, "p.Drawer" },
                { ReportHeadersEnum.EmployeeId, "it.EmployeeID" },
                { ReportHeadersEnum.EmployeeDisplayName, "e.DisplayName" },
                { ReportHeadersEnum.IssuedTime, "it.IssuedTime" },
                // The status type ids, comma separated.
                { ReportHeadersEnum.ToolStatus, "(SELECT " + (DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLServer ? "STRING_AGG" : "GROUP_CONCAT") + "(ts.StatusID, ',') FROM ToolStatus ts WHERE ts.ToolID = t.ID)" },
                // The first of the tool's statuses, which the state filter compares.
                { ReportHeadersEnum.StatusType, "(SELECT MIN(ts.StatusID) FROM ToolStatus ts WHERE ts.ToolID = t.ID)" },
                // Worked out from the statuses and the issue by the data grid.
                { ReportHeadersEnum.ConditionView, "NULL" },
            };
        }

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = CreateToolNodes(request);
            if (request.ReportType == ReportTypes.ToolInventoryStates)
            {
                // The states are the status types; the filter is no column.
                AddNode(AddNode(root, ReportHeadersEnum.OPTION_TOOL, display: false), ReportHeadersEnum.TOOL_STATE,
                    new ReportListFilter(ReportHeadersEnum.WorkflowStepDisplayName, request), false);
            }
            return root;
        }
    }
}
