using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The maintenance of the tools whose home is the request's location or a location under it,
    /// one row a tool and maintenance type: when it was last done and when it is due. The device
    /// maintenance is that of the devices' own tools at the location; the tool states tab's
    /// maintenance states are the tools' rows, filtered by the maintenance type and the due date.
    /// </summary>
    public class ToolMaintenanceReport : AbstractTableReport
    {
        private readonly ReportTypes mReportType;

        public ToolMaintenanceReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request), CreateColumns(request))
        {
            mReportType = request.ReportType;
        }

        /// <summary>
        /// d is the device whose own tool t is, at dl.
        /// </summary>
        protected override string FromClause => ToolFromClause + @"
                INNER JOIN ToolMaintenance tm ON tm.ToolID = t.ID
                INNER JOIN MasterMaintenance mm ON mm.ID = tm.MasterMaintenanceID
                INNER JOIN MaintenanceTypes mty ON mty.ID = mm.MaintenanceTypeID
                LEFT JOIN Devices d ON d.ToolID = t.ID
                LEFT JOIN Locations dl ON dl.ID = d.InventoryLocationID";

        protected override string LocationFilter => InLocation(mReportType == ReportTypes.DeviceMaintenance ? "d.InventoryLocationID" : "t.HomeLocationID");

        protected override string OrderBy => "t.ID, mm.MaintenanceTypeID";

        protected override string DeactivatedColumn => "t.Deactivated";

        protected override void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
            if (mReportType == ReportTypes.DeviceMaintenance)
            {
                filters.Add("d.ToolID IS NOT NULL");
            }
        }

        protected override Type GetDisplayType(ReportHeadersEnum header)
        {
            return header == ReportHeadersEnum.START_STATE ? typeof(DateTime) : base.GetDisplayType(header);
        }

        private static Dictionary<ReportHeadersEnum, string> CreateColumns(WcfReportRequestData request)
        {
            return new Dictionary<ReportHeadersEnum, string>(ToolColumns)
            {
                { ReportHeadersEnum.MaintenanceType, "mm.MaintenanceTypeID" },
                { ReportHeadersEnum.MaintenanceTypeDisplayName, Text("mty.CustomTextID", request) },
                { ReportHeadersEnum.StationlocationId, "d.InventoryLocationID" },
                { ReportHeadersEnum.StationlocationDisplayName, "dl.Name" },
                // Last done, and due.
                { ReportHeadersEnum.EventCompletionUTC, "tm.DateLastMaintenance" },
                { ReportHeadersEnum.STATE_DATETIME, "tm.DueDate" },
                { ReportHeadersEnum.START_STATE, "tm.DueDate" },
            };
        }

        /// <summary>
        /// The maintenance states' categories are the maintenance types, and their state starts
        /// when the maintenance is due; both are filters, no columns.
        /// </summary>
        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            if (request.ReportType == ReportTypes.DeviceMaintenance)
            {
                AddNode(root, ReportHeadersEnum.StationlocationDisplayName, new ReportListFilter(ReportHeadersEnum.StationlocationDisplayName, request));
            }
            else
            {
                AddNode(root, ReportHeadersEnum.ToolID);
            }
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription);
            if (request.ReportType == ReportTypes.ToolMaintenanceStates)
            {
                AddNode(root, ReportHeadersEnum.ToolStorageLocation);
                AddNode(root, ReportHeadersEnum.MaintenanceTypeDisplayName);
                AddNode(root, ReportHeadersEnum.STATE_DATETIME);
                ReportTreeNode location = AddNode(root, ReportHeadersEnum.OPTION_LOCATION, display: false);
                AddNode(location, ReportHeadersEnum.Category, new ReportListFilter(ReportHeadersEnum.MaintenanceTypeDisplayName, request), false);
                AddNode(location, ReportHeadersEnum.START_STATE, new ReportDateTimeFilter(true, false), false);
                return root;
            }
            AddNode(root, ReportHeadersEnum.SerialNumber_US);
            AddNode(root, ReportHeadersEnum.MaintenanceTypeDisplayName, new ReportListFilter(ReportHeadersEnum.MaintenanceTypeDisplayName, request));
            AddNode(root, ReportHeadersEnum.EventCompletionUTC, new ReportDateTimeFilter(true, false));
            AddNode(root, ReportHeadersEnum.STATE_DATETIME, new ReportDateTimeFilter(true, true));
            return root;
        }
    }
}
