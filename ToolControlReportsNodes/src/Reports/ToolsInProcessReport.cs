using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The tools and personal (customer owned) tools in a process that starts at or goes to the
    /// request's location or a location under it: where from and to, their process status, who
    /// started it, when, and when it is to be done. The tool states tab's in process states are the
    /// same rows. The processes are kept by the service's database only.
    /// </summary>
    public class ToolsInProcessReport : AbstractTableReport
    {
        /// <summary>
        /// The statuses of a tool moving through a process (ToolStatuses.IsToolProcessStatus).
        /// </summary>
        private static readonly ToolStatuses[] ProcessStatuses = { ToolStatuses.WaitingForCourier, ToolStatuses.InProcess, ToolStatuses.InTransit, ToolStatuses.WaitingForEmployee };

        public ToolsInProcessReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), CreateColumns(request))
        {
        }

        /// <summary>
        /// ol is where the process is, dl where it goes, oe who started it, st the tool's process
        /// status.
        /// </summary>
        protected override string FromClause => @"FROM ToolsInProcess tip
                LEFT JOIN Tools t ON t.ID = tip.ToolID
                LEFT JOIN MasterTools mt ON mt.ID = t.MasterToolID
                LEFT JOIN PersonalTools pt ON pt.ID = tip.PersonalToolID
                INNER JOIN Locations ol ON ol.ID = tip.LocationID
                LEFT JOIN Locations dl ON dl.ID = tip.DestLocationId
                INNER JOIN Employees oe ON oe.ID = tip.OriginatorID
                LEFT JOIN StatusTypes st ON st.ID = (SELECT MIN(ts.StatusID) FROM ToolStatus ts WHERE ts.ToolID = tip.ToolID AND ts.StatusID IN (" + ParameterList("process", ProcessStatuses.Length) + "))";

        protected override string LocationFilter => InLocation("tip.LocationID") + " OR " + InLocation("tip.DestLocationId");

        protected override string OrderBy => "tip.ID";

        protected override void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
            AddParameters(parameters, "process", ProcessStatuses.Cast<int>());
        }

        protected override Type GetDisplayType(ReportHeadersEnum header)
        {
            switch (header)
            {
                case ReportHeadersEnum.Dates:
                case ReportHeadersEnum.ReportLevel4B:
                    return typeof(DateTime);
                case ReportHeadersEnum.CustomerOwnedEquipmentAll:
                    return typeof(bool);
                default:
                    return base.GetDisplayType(header);
            }
        }

        private static Dictionary<ReportHeadersEnum, string> CreateColumns(WcfReportRequestData request)
        {
            string status = Text("st.NameTextID", request);
            const string personal = "CASE WHEN tip.PersonalToolID IS NULL THEN 0 ELSE 1 END";
            return new Dictionary<ReportHeadersEnum, string>
            {
                { ReportHeadersEnum.ToolProcessId_US, "tip.ID" },
                { ReportHeadersEnum.ToolID, "tip.ToolID" },
                { ReportHeadersEnum.PersonalToolsID, "tip.PersonalToolID" },
                { ReportHeadersEnum.SerialNumber_US, "t.SerialNumber" },
                { ReportHeadersEnum.PartNumber_US, "COALESCE(mt.PartNumber, pt.PartNumber)" },
                { ReportHeadersEnum.ToolDescription_US, "COALESCE(mt.Description, pt.Description)" },
                { ReportHeadersEnum.Origin, "ol.Name" },
                { ReportHeadersEnum.Locations, "ol.Name" },
                { ReportHeadersEnum.StationlocationId, "tip.LocationID" },
                { ReportHeadersEnum.Destination, "dl.Name" },
                { ReportHeadersEnum.StatusType, "st.ID" },
                { ReportHeadersEnum.Status, status },
                { ReportHeadersEnum.ReportLevelAll, status },
                { ReportHeadersEnum.EmployeeId, "tip.OriginatorID" },
                { ReportHeadersEnum.SourceSystem, "oe.DisplayName" },
                // Started, and to be done.
                { ReportHeadersEnum.Dates, "tip.StartTime" },
                { ReportHeadersEnum.DeviceCompletionTime, "tip.EstCompletionTime" },
                { ReportHeadersEnum.ReportLevel4B, "tip.EstCompletionTime" },
                // The yes/no list filter compares its own column.
                { ReportHeadersEnum.CustomerOwnedEquipmentAll, personal },
                { ReportHeadersEnum.LockedDisplayName, personal },
            };
        }

        /// <summary>
        /// The in process states filter by the start dates, the location, the process status, who
        /// started it (the source), the time it is to be done (its time category) and whether the
        /// tool is customer owned.
        /// </summary>
        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.ToolProcessId_US, new ReportIntFilter());
            AddNode(root, ReportHeadersEnum.ToolID);
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription_US);
            AddNode(root, ReportHeadersEnum.SerialNumber_US);
            AddNode(root, ReportHeadersEnum.Origin);
            AddNode(root, ReportHeadersEnum.Destination);
            AddNode(root, ReportHeadersEnum.DeviceCompletionTime);
            if (request.ReportType != ReportTypes.ToolStateInProcess)
            {
                AddNode(root, ReportHeadersEnum.Status, new ReportListFilter(ReportHeadersEnum.StatusTypeDisplayName, request));
                AddNode(root, ReportHeadersEnum.Dates, new ReportDateTimeFilter(true, false));
                return root;
            }
            AddNode(root, ReportHeadersEnum.Dates, new ReportDateTimeFilter(true, false));
            AddNode(root, ReportHeadersEnum.Locations, new ReportListFilter(ReportHeadersEnum.StationlocationDisplayName, request), false);
            AddNode(AddNode(root, ReportHeadersEnum.Level), ReportHeadersEnum.ReportLevelAll, new ReportListFilter(ReportHeadersEnum.StatusTypeDisplayName, request));
            AddNode(AddNode(root, ReportHeadersEnum.Source), ReportHeadersEnum.SourceSystem, new ReportListFilter(ReportHeadersEnum.EmployeeDisplayName, request));
            AddNode(AddNode(root, ReportHeadersEnum.TimeCategories), ReportHeadersEnum.ReportLevel4B, new ReportDateTimeFilter(true, true), false);
            AddNode(AddNode(root, ReportHeadersEnum.CustomerOwnedEquipment), ReportHeadersEnum.CustomerOwnedEquipmentAll,
                new ReportListFilter(ReportHeadersEnum.LockedDisplayName, request), false);
            return root;
        }
    }
}
