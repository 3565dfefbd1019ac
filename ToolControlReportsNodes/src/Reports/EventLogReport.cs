using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The events logged at the request's location or a location under it, newest first: all of
    /// them for the event history, the issues and returns of tools for the tool usage, and the
    /// employees' access to the devices for the device access.
    /// </summary>
    public class EventLogReport : AbstractTableReport
    {
        /// <summary>
        /// The actions the devices log when an employee is let in or refused (AccessLogBuilder).
        /// </summary>
        internal static readonly LogActions[] AccessActions =
        {
            LogActions.UnlockedStarted, LogActions.UnlockedFailedUnauthorizedUser, LogActions.AccessDeniedIssuedToolLockOut,
            LogActions.AccessAttendantUnlockWithBypass, LogActions.ToolCribAttendantLogin,
        };

        /// <summary>
        /// The actions of a tool's issue and return.
        /// </summary>
        private static readonly LogActions[] UsageActions = { LogActions.Issuance, LogActions.IssuedToolAdded, LogActions.IssuedToolReturned };

        private readonly ReportTypes mReportType;

        public EventLogReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), new Dictionary<ReportHeadersEnum, string>
        {
            { ReportHeadersEnum.EventCompletionUTC, "el.EventTime" },
            { ReportHeadersEnum.LogAction, "el.ActionID" },
            { ReportHeadersEnum.LogActionDisplay, "el.ActionID" },
            { ReportHeadersEnum.ActionById, "el.EmployeeID" },
            { ReportHeadersEnum.ActionByDisplayName, "e.DisplayName" },
            { ReportHeadersEnum.IssuedById, "el.EmployeeID" },
            { ReportHeadersEnum.IssuedBy, "e.DisplayName" },
            { ReportHeadersEnum.EmployeeId, "el.EmployeeID" },
            { ReportHeadersEnum.EmployeeDisplayName, "e.DisplayName" },
            { ReportHeadersEnum.IssuedToDisplayName, "ae.DisplayName" },
            { ReportHeadersEnum.IssuedToId, "el.AffectedEmployeeID" },
            { ReportHeadersEnum.ToolID, "el.ToolID" },
            { ReportHeadersEnum.SerialNumber_US, "t.SerialNumber" },
            { ReportHeadersEnum.PartNumber_US, "mt.PartNumber" },
            { ReportHeadersEnum.ToolDescription, "mt.Description" },
            { ReportHeadersEnum.Origin, "sl.Name" },
            { ReportHeadersEnum.Destination, "dl.Name" },
            { ReportHeadersEnum.StationlocationId, "el.LocationSourceID" },
            { ReportHeadersEnum.StationlocationDisplayName, "sl.Name" },
        })
        {
            mReportType = request.ReportType;
        }

        /// <summary>
        /// e is the employee who acted, ae the one the event is about (to whom a tool is issued),
        /// sl the event's source (the device) and dl its destination.
        /// </summary>
        protected override string FromClause => @"FROM EventLog el
                LEFT JOIN Tools t ON t.ID = el.ToolID
                LEFT JOIN MasterTools mt ON mt.ID = t.MasterToolID
                LEFT JOIN Employees e ON e.ID = el.EmployeeID
                LEFT JOIN Employees ae ON ae.ID = el.AffectedEmployeeID
                LEFT JOIN Locations sl ON sl.ID = el.LocationSourceID
                LEFT JOIN Locations dl ON dl.ID = el.LocationDestID";

        protected override string LocationFilter => EventAtLocation("el");

        protected override string OrderBy => "el.EventTime DESC, el.ID DESC";

        /// <summary>
        /// The event is at the location when any of its locations is, as the history finds it.
        /// </summary>
        internal static string EventAtLocation(string eventAlias)
        {
            return $@"EXISTS (SELECT 1 FROM LocationsClosure lc WHERE lc.Ancestor = @locationId AND lc.Descendant IN ({eventAlias}.ParentAffEmpID, {eventAlias}.ParentSourceID,
                {eventAlias}.ParentDestID, {eventAlias}.ParentGroupID, {eventAlias}.LocationDestID, {eventAlias}.LocationSourceID))";
        }

        protected override void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
            LogActions[] actions = mReportType == ReportTypes.ToolUsage ? UsageActions : mReportType == ReportTypes.DeviceAccess ? AccessActions : null;
            if (actions != null)
            {
                filters.Add("el.ActionID IN (" + ParameterList("action", actions.Length) + ")");
                AddParameters(parameters, "action", actions.Cast<int>());
            }
        }

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.EventCompletionUTC, new ReportDateTimeFilter(true, false));
            switch (request.ReportType)
            {
                case ReportTypes.DeviceAccess:
                    AddNode(root, ReportHeadersEnum.StationlocationDisplayName, new ReportListFilter(ReportHeadersEnum.StationlocationDisplayName, request));
                    AddNode(root, ReportHeadersEnum.EmployeeDisplayName, new ReportListFilter(ReportHeadersEnum.EmployeeDisplayName, request));
                    AddNode(root, ReportHeadersEnum.LogActionDisplay);
                    break;
                case ReportTypes.ToolUsage:
                    AddNode(root, ReportHeadersEnum.LogActionDisplay);
                    AddNode(root, ReportHeadersEnum.ToolID);
                    AddNode(root, ReportHeadersEnum.PartNumber_US);
                    AddNode(root, ReportHeadersEnum.ToolDescription);
                    AddNode(root, ReportHeadersEnum.IssuedBy, new ReportListFilter(ReportHeadersEnum.IssuedBy, request));
                    AddNode(root, ReportHeadersEnum.IssuedToDisplayName);
                    break;
                default:
                    AddNode(root, ReportHeadersEnum.LogActionDisplay, new ReportListFilter(ReportHeadersEnum.LogActionDisplay, request));
                    AddNode(root, ReportHeadersEnum.ActionByDisplayName, new ReportListFilter(ReportHeadersEnum.ActionByDisplayName, request));
                    AddNode(root, ReportHeadersEnum.ToolID);
                    AddNode(root, ReportHeadersEnum.PartNumber_US);
                    AddNode(root, ReportHeadersEnum.Origin);
                    AddNode(root, ReportHeadersEnum.Destination);
                    break;
            }
            return root;
        }
    }
}
