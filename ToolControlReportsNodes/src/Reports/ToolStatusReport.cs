using System.Collections.Generic;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The statuses of the tools whose home is the request's location or a location under it, one
    /// row a status: which, since when and who set it. The tool states tab's status states are
    /// the same rows, filtered by the status.
    /// </summary>
    public class ToolStatusReport : AbstractTableReport
    {
        public ToolStatusReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), CreateColumns(request))
        {
        }

        protected override string FromClause => ToolFromClause + @"
                INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
                INNER JOIN StatusTypes st ON st.ID = ts.StatusID
                LEFT JOIN Employees e ON e.ID = ts.EmployeeID";

        protected override string LocationFilter => InLocation("t.HomeLocationID");

        protected override string OrderBy => "t.ID, ts.StatusID";

        protected override string DeactivatedColumn => "t.Deactivated";

        private static Dictionary<ReportHeadersEnum, string> CreateColumns(WcfReportRequestData request)
        {
            return new Dictionary<ReportHeadersEnum, string>(ToolColumns)
            {
                { ReportHeadersEnum.StatusType, "ts.StatusID" },
                { ReportHeadersEnum.StatusTypeDisplayName, Text("st.NameTextID", request) },
                { ReportHeadersEnum.ChangedById, "ts.EmployeeID" },
                { ReportHeadersEnum.ChangedByDisplayName, "e.DisplayName" },
                { ReportHeadersEnum.STATE_DATETIME, "ts.DateApplied" },
            };
        }

        /// <summary>
        /// The status filters offer every status type.
        /// </summary>
        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.ToolID);
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription);
            AddNode(root, ReportHeadersEnum.ToolStorageLocation);
            if (request.ReportType == ReportTypes.ToolStatusStates)
            {
                AddNode(root, ReportHeadersEnum.StatusTypeDisplayName);
                AddNode(root, ReportHeadersEnum.STATE_DATETIME);
                AddNode(root, ReportHeadersEnum.ToolControlStateFakeHeader, new ReportListFilter(ReportHeadersEnum.WorkflowStepDisplayName, request), false);
                return root;
            }
            AddNode(root, ReportHeadersEnum.SerialNumber_US);
            AddNode(root, ReportHeadersEnum.StatusTypeDisplayName, new ReportListFilter(ReportHeadersEnum.WorkflowStepDisplayName, request));
            AddNode(root, ReportHeadersEnum.ChangedByDisplayName, new ReportListFilter(ReportHeadersEnum.ChangedByDisplayName, request));
            AddNode(root, ReportHeadersEnum.STATE_DATETIME, new ReportDateTimeFilter(true, false));
            return root;
        }
    }
}
