using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The issued tools whose home is the request's location or a location under it: to whom,
    /// where and since when. The tool states tab's issued states also hold the tools that a
    /// status takes out of their device (managed out), as its device's count of tools out does.
    /// </summary>
    public class ToolsIssuedReport : AbstractTableReport
    {
        /// <summary>
        /// The headers the issued states name by number: the device the tool is out of (a filter
        /// under TOOL_FILTER), whether it is managed out rather than issued (the hot link to a
        /// device's tools managed out selects 1), and the tool's category, its issue behavior.
        /// </summary>
        private const ReportHeadersEnum DeviceHeader = (ReportHeadersEnum)192;
        private const ReportHeadersEnum ManagedOutHeader = (ReportHeadersEnum)181;
        private const ReportHeadersEnum ToolCategoryHeader = (ReportHeadersEnum)217;

        /// <summary>
        /// A status that hides an issued tool takes the tool out of its device.
        /// </summary>
        private const string ManagedOut = "EXISTS (SELECT 1 FROM ToolStatus ts INNER JOIN StatusTypes st ON st.ID = ts.StatusID WHERE ts.ToolID = t.ID AND st.HideIssuedTool = 1)";

        private readonly ReportTypes mReportType;

        public ToolsIssuedReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), CreateColumns())
        {
            mReportType = request.ReportType;
        }

        /// <summary>
        /// IssuedTools is "it", as the list filter of groups names it; wl is the location the tool
        /// is issued to, dl its device.
        /// </summary>
        protected override string FromClause => ToolFromClause + @"
                LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                LEFT JOIN Employees e ON e.ID = it.EmployeeID
                LEFT JOIN Locations wl ON wl.ID = it.LocationID
                LEFT JOIN Locations dl ON dl.ID = t.DeviceLocationID";

        protected override string LocationFilter => InLocation("t.HomeLocationID");

        protected override string OrderBy => "t.ID";

        protected override string DeactivatedColumn => "t.Deactivated";

        protected override void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
            filters.Add(mReportType == ReportTypes.ToolIssuedStates ? "it.ToolID IS NOT NULL OR " + ManagedOut : "it.ToolID IS NOT NULL");
        }

        protected override Type GetDisplayType(ReportHeadersEnum header)
        {
            switch (header)
            {
                case ManagedOutHeader:
                    return typeof(bool);
                case ToolCategoryHeader:
                    return typeof(IssueBehavior);
                default:
                    return base.GetDisplayType(header);
            }
        }

        private static Dictionary<ReportHeadersEnum, string> CreateColumns()
        {
            return new Dictionary<ReportHeadersEnum, string>(ToolColumns)
            {
                { ReportHeadersEnum.SERIAL_NUMBER, "t.SerialNumber" },
                { ReportHeadersEnum.IssueBehaviorDisplay, "mt.IssueBehavior" },
                { ToolCategoryHeader, "mt.IssueBehavior" },
                { ReportHeadersEnum.EmployeeId, "it.EmployeeID" },
                { ReportHeadersEnum.EmployeeDisplayName, "e.DisplayName" },
                { ReportHeadersEnum.EMPLOYEE_NAME, "e.DisplayName" },
                { ReportHeadersEnum.IssuedTime, "it.IssuedTime" },
                { ReportHeadersEnum.OPTIONS_HISTORY, "it.IssuedTime" },
                { ReportHeadersEnum.WORKCENTER_NAME, "wl.Name" },
                { ReportHeadersEnum.StationlocationId, "t.DeviceLocationID" },
                // Out since its issue, or since the status that took it out.
                { ReportHeadersEnum.STATE_DATETIME, "COALESCE(it.IssuedTime, (SELECT MAX(ts.DateApplied) FROM ToolStatus ts INNER JOIN StatusTypes st ON st.ID = ts.StatusID WHERE ts.ToolID = t.ID AND st.HideIssuedTool = 1))" },
                { ManagedOutHeader, "CASE WHEN it.ToolID IS NULL THEN 1 ELSE 0 END" },
                // The yes/no list filters compare their own columns: managed out, and whether the
                // tool has a serial number.
                { ReportHeadersEnum.LockedDisplayName, "CASE WHEN it.ToolID IS NULL THEN 1 ELSE 0 END" },
                { ReportHeadersEnum.DeletedDisplayName, "CASE WHEN t.SerialNumber IS NULL THEN 0 ELSE 1 END" },
            };
        }

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            if (request.ReportType != ReportTypes.ToolIssuedStates)
            {
                return CreateToolNodes(request);
            }

            var root = new ReportTreeNode();
            AddNode(AddNode(root, ReportHeadersEnum.TOOL_FILTER, display: false), DeviceHeader,
                new ReportListFilter(ReportHeadersEnum.StationlocationDisplayName, request), false);
            AddNode(root, ReportHeadersEnum.ToolID);
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription);
            AddNode(root, ReportHeadersEnum.SERIAL_NUMBER, new ReportListFilter(ReportHeadersEnum.DeletedDisplayName, request));
            AddNode(root, ToolCategoryHeader, new ReportListFilter(ReportHeadersEnum.IssueBehaviorDisplay, request));
            AddNode(root, ReportHeadersEnum.EMPLOYEE_NAME, new ReportListFilter(ReportHeadersEnum.EmployeeDisplayName, request));
            // Work centers are the groups of the employees the tools are issued to.
            AddNode(root, ReportHeadersEnum.WORKCENTER_NAME, new ReportListFilter(ReportHeadersEnum.EmployeesDisplayName, request));
            AddNode(root, ReportHeadersEnum.STATE_DATETIME, new ReportDateTimeFilter(true, false));
            AddNode(root, ManagedOutHeader, new ReportListFilter(ReportHeadersEnum.LockedDisplayName, request));
            // The history of the issues of the last days.
            AddNode(AddNode(root, ReportHeadersEnum.OPTIONS, display: false), ReportHeadersEnum.OPTIONS_HISTORY, new ReportDateTimeFilter(true, false), false);
            return root;
        }
    }
}
