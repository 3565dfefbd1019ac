using System.Collections.Generic;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The master tools of the tools whose home is the request's location or a location under it:
    /// part number, description, issue behavior and default tolerance.
    /// </summary>
    public class MasterToolInventoryReport : AbstractTableReport
    {
        public MasterToolInventoryReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), new Dictionary<ReportHeadersEnum, string>
        {
            { ReportHeadersEnum.PartNumber_US, "mt.PartNumber" },
            { ReportHeadersEnum.ToolDescription, "mt.Description" },
            { ReportHeadersEnum.IssueBehaviorDisplay, "mt.IssueBehavior" },
            { ReportHeadersEnum.MasterTolerance, "mt.DefaultTolerance" },
            { ReportHeadersEnum.BooleanDeleted, "mt.Deactivated" },
        })
        {
        }

        protected override string FromClause => "FROM MasterTools mt";

        protected override string LocationFilter => "EXISTS (SELECT 1 FROM Tools t WHERE t.MasterToolID = mt.ID AND t.Deactivated = 0 AND " + InLocation("t.HomeLocationID") + ")";

        protected override string OrderBy => "mt.PartNumber";

        protected override string DeactivatedColumn => "mt.Deactivated";

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription);
            AddNode(root, ReportHeadersEnum.IssueBehaviorDisplay, new ReportListFilter(ReportHeadersEnum.IssueBehaviorDisplay, request));
            AddNode(root, ReportHeadersEnum.MasterTolerance);
            return root;
        }
    }
}
