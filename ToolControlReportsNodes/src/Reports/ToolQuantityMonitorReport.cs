using System.Collections.Generic;
using System.Data.Common;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The master tools whose quantity monitor at the request's location or a location under it is
    /// reached: to reorder, the active tools homed there come to no more than the reorder point;
    /// to restock, those not issued come to less than the minimum.
    /// </summary>
    public class ToolQuantityMonitorReport : AbstractTableReport
    {
        private readonly ReportTypes mReportType;

        public ToolQuantityMonitorReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), new Dictionary<ReportHeadersEnum, string>
        {
            { ReportHeadersEnum.PartNumber_US, "mt.PartNumber" },
            { ReportHeadersEnum.ToolDescription, "mt.Description" },
            { ReportHeadersEnum.IssueBehaviorDisplay, "mt.IssueBehavior" },
            { ReportHeadersEnum.ToolStorageLocation, "ql.Name" },
            { ReportHeadersEnum.BooleanDeleted, "mt.Deactivated" },
        })
        {
            mReportType = request.ReportType;
        }

        protected override string FromClause => @"FROM ToolQuantityMonitors qm
                INNER JOIN MasterTools mt ON mt.ID = qm.MasterToolID
                INNER JOIN Locations ql ON ql.ID = qm.LocationID";

        protected override string LocationFilter => InLocation("qm.LocationID");

        protected override string OrderBy => "ql.Name, mt.PartNumber";

        protected override string DeactivatedColumn => "mt.Deactivated";

        protected override void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
            string quantity = @"(SELECT COALESCE(SUM(t.Quantity), 0) FROM Tools t WHERE t.MasterToolID = qm.MasterToolID AND t.Deactivated = 0
                AND t.HomeLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = qm.LocationID)";
            filters.Add(mReportType == ReportTypes.ToolQuantityMonitorReOrder
                ? quantity + ") <= qm.ReorderPoint"
                : quantity + " AND NOT EXISTS (SELECT 1 FROM IssuedTools it WHERE it.ToolID = t.ID)) < qm.Minimum");
        }

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.ToolStorageLocation);
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription);
            AddNode(root, ReportHeadersEnum.IssueBehaviorDisplay, new ReportListFilter(ReportHeadersEnum.IssueBehaviorDisplay, request));
            return root;
        }
    }
}
