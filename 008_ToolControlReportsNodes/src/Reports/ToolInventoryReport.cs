using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ToolControlDatabase;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The tools whose home is the request's location or a location under it: what each is, where
    /// it is kept, to whom it is issued and its statuses. Deactivated tools are in it only while
    /// the deleted column is selected.
    /// </summary>
    public class ToolInventoryReport : AbstractReport
    {
        /// <summary>
        /// IssuedTools is "it", as the list filter of groups names it.
        /// </summary>
        private const string FromClause = @"FROM Tools t
                INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
                INNER JOIN Locations hl ON hl.ID = t.HomeLocationID
                LEFT JOIN Pockets p ON p.ID = t.PocketID
                LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                LEFT JOIN Employees e ON e.ID = it.EmployeeID";

        /// <summary>
        /// Made with the report, as the statuses' SQL depends on the database engine.
        /// </summary>
        private readonly Dictionary<ReportHeadersEnum, string> mColumns = new Dictionary<ReportHeadersEnum, string>
        {
            { ReportHeadersEnum.ToolID, "t.ID" },
            { ReportHeadersEnum.ToolNumber, "t.ID" },
            { ReportHeadersEnum.SerialNumber_US, "t.SerialNumber" },
            { ReportHeadersEnum.PartNumber_US, "mt.PartNumber" },
            { ReportHeadersEnum.ToolDescription, "mt.Description" },
            { ReportHeadersEnum.ToolHomeLocationID, "t.HomeLocationID" },
            { ReportHeadersEnum.ToolStorageLocation, "hl.Name" },
            { ReportHeadersEnum.ParentToolStorageLocation, "(SELECT pl.Name FROM LocationsClosure lc INNER JOIN Locations pl ON pl.ID = lc.Ancestor WHERE lc.Descendant = t.HomeLocationID AND lc.Depth = 1)" },
            { ReportHeadersEnum.Drawer, "p.Drawer" },
            { ReportHeadersEnum.DrawerViewAndNumber, "p.Drawer" },
            { ReportHeadersEnum.EmployeeId, "it.EmployeeID" },
            { ReportHeadersEnum.EmployeeDisplayName, "e.DisplayName" },
            { ReportHeadersEnum.IssuedTime, "it.IssuedTime" },
            // The status type ids, comma separated.
            { ReportHeadersEnum.ToolStatus, "(SELECT " + (DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLServer ? "STRING_AGG" : "GROUP_CONCAT") + "(ts.StatusID, ',') FROM ToolStatus ts WHERE ts.ToolID = t.ID)" },
            // Worked out from the statuses and the issue by the data grid.
            { ReportHeadersEnum.ConditionView, "NULL" },
            { ReportHeadersEnum.BooleanDeleted, "t.Deactivated" },
        };

        /// <summary>
        /// Without a tree the report shows the tools with their place and issue, and can be
        /// filtered by the employee they are issued to and by the time they were issued.
        /// </summary>
        public ToolInventoryReport(WcfReportRequestData request, ReportTreeNode rootNode) : base(request, rootNode ?? CreateDefaultReportNodes(request))
        {
        }

        private static ReportTreeNode CreateDefaultReportNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.PartNumber_US));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolDescription));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.SerialNumber_US));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolStorageLocation));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.EmployeeDisplayName, true, 1f, new ReportListFilter(ReportHeadersEnum.EmployeeDisplayName, request)));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.IssuedTime, true, 1f, new ReportDateTimeFilter(true, false)));
            return root;
        }

        protected override Dictionary<ReportHeadersEnum, string> ColumnStringsDictionary => mColumns;

        internal override List<string[]> GetReportData(WcfReportRequestData request, DbConnection dbConnection)
        {
            List<ReportHeader> headers = GetReportHeaders(true, false, out _);
            var rows = new List<string[]>();
            if (headers.Count == 0)
            {
                return rows;
            }

            var (filters, parameters) = GetSqlFilters();
            filters.Insert(0, "t.HomeLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)");
            parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, request.CurrentLocationId));
            if (headers.All(h => h.Name != ReportHeadersEnum.BooleanDeleted))
            {
                filters.Add("t.Deactivated = 0");
            }

            string query = "SELECT " + string.Join(", ", headers.Select(h => mColumns[h.Name])) + "\n" + FromClause +
                "\nWHERE (" + string.Join(") AND (", filters) + ")\nORDER BY t.ID";

            CultureInfo culture = CultureInfo.GetCultureInfo(request.CultureName);
            TimeZoneInfo timeZone = request.TimeZoneId == TimeZoneInfo.Local.Id ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(request.TimeZoneId);
            using (DbCommand command = DalFactory.GetDbCommand(query, dbConnection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(headers.Select((h, i) => FormatCell(reader.GetValue(i), h.Name.GetColumnDataType(), culture, timeZone)).ToArray());
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The text the data grid reads back with the column type's converter: times in the
        /// request's time zone, yes/no as True/False.
        /// </summary>
        private static string FormatCell(object value, Type columnType, CultureInfo culture, TimeZoneInfo timeZone)
        {
            if (value == DBNull.Value)
            {
                return null;
            }
            if (columnType == typeof(DateTime))
            {
                DateTime utc = DateTime.SpecifyKind(Convert.ToDateTime(value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                return TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone).ToString(culture);
            }
            if (columnType == typeof(bool))
            {
                return Convert.ToBoolean(value).ToString();
            }
            return Convert.ToString(value, culture);
        }
    }
}
