using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The employees who were let in or refused at a device of the request's location or of a
    /// location under it, each with the time of the last of these events.
    /// </summary>
    public class AccessSummaryReport : AbstractTableReport
    {
        /// <summary>
        /// The access events of employee e at the location.
        /// </summary>
        private static readonly string AccessEvents = "FROM EventLog x WHERE x.EmployeeID = e.ID AND x.ActionID IN (" +
            ParameterList("access", EventLogReport.AccessActions.Length) + ") AND " + EventLogReport.EventAtLocation("x");

        public AccessSummaryReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), new Dictionary<ReportHeadersEnum, string>
        {
            { ReportHeadersEnum.EmployeeId, "e.ID" },
            { ReportHeadersEnum.EmployeeDisplayName, "e.DisplayName" },
            { ReportHeadersEnum.EventCompletionUTC, "(SELECT MAX(x.EventTime) " + AccessEvents + ")" },
            { ReportHeadersEnum.BooleanDeleted, "e.Deactivated" },
        })
        {
        }

        protected override string FromClause => "FROM Employees e";

        protected override string LocationFilter => "EXISTS (SELECT 1 " + AccessEvents + ")";

        protected override string OrderBy => "e.DisplayName";

        protected override string DeactivatedColumn => "e.Deactivated";

        protected override void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
            AddParameters(parameters, "access", EventLogReport.AccessActions.Cast<int>());
        }

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.EmployeeDisplayName, new ReportListFilter(ReportHeadersEnum.EmployeeDisplayName, request));
            AddNode(root, ReportHeadersEnum.EventCompletionUTC, new ReportDateTimeFilter(true, false));
            return root;
        }
    }
}
