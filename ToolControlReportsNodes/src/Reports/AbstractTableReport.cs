using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    /// A report whose rows are one query over the database's tables: the selected columns of the
    /// rows of the request's location (or a location under it), through the selected filters and
    /// the conditions of the report's kind. Rows of deactivated records are in it only while the
    /// deleted column is selected.
    /// </summary>
    public abstract class AbstractTableReport : AbstractReport
    {
        /// <summary>
        /// A tool (t), its master tool (mt) and its home (hl), which the tool reports start from.
        /// </summary>
        protected const string ToolFromClause = @"FROM Tools t
                INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
                INNER JOIN Locations hl ON hl.ID = t.HomeLocationID";

        /// <summary>
        /// The languages of the CustomText table's columns.
        /// </summary>
        private static readonly string[] TextLanguages = { "en", "fr", "de", "it", "pt", "es", "ja", "ko", "zh" };

        private readonly Dictionary<ReportHeadersEnum, string> mColumns;

        protected AbstractTableReport(WcfReportRequestData request, ReportTreeNode rootNode, Dictionary<ReportHeadersEnum, string> columns) : base(request, rootNode)
        {
            mColumns = columns;
        }

        protected override Dictionary<ReportHeadersEnum, string> ColumnStringsDictionary => mColumns;

        /// <summary>
        /// The FROM clause with its joins.
        /// </summary>
        protected abstract string FromClause { get; }

        /// <summary>
        /// The condition that keeps the rows of the location @locationId and of those under it.
        /// </summary>
        protected abstract string LocationFilter { get; }

        protected abstract string OrderBy { get; }

        /// <summary>
        /// The yes/no column of deactivated records, or null when the report has none.
        /// </summary>
        protected virtual string DeactivatedColumn => null;

        /// <summary>
        /// Adds the conditions of the report's kind, with their parameters.
        /// </summary>
        protected virtual void AddKindFilters(List<string> filters, List<DbParameter> parameters)
        {
        }

        /// <summary>
        /// The type a column's values are shown as: the enum whose text an id column shows, or the
        /// column's own type.
        /// </summary>
        protected virtual Type GetDisplayType(ReportHeadersEnum header)
        {
            switch (header)
            {
                case ReportHeadersEnum.IssueBehaviorDisplay:
                    return typeof(IssueBehavior);
                case ReportHeadersEnum.LogActionDisplay:
                    return typeof(LogActions);
                default:
                    return header.GetColumnDataType();
            }
        }

        /// <summary>
        /// The tool columns that the tool reports share, on the tables of ToolFromClause.
        /// </summary>
        protected static Dictionary<ReportHeadersEnum, string> ToolColumns => new Dictionary<ReportHeadersEnum, string>
        {
            { ReportHeadersEnum.ToolID, "t.ID" },
            { ReportHeadersEnum.SerialNumber_US, "t.SerialNumber" },
            { ReportHeadersEnum.PartNumber_US, "mt.PartNumber" },
            { ReportHeadersEnum.ToolDescription, "mt.Description" },
            { ReportHeadersEnum.ToolStorageLocation, "hl.Name" },
            { ReportHeadersEnum.BooleanDeleted, "t.Deactivated" },
        };

        /// <summary>
        /// The condition that the location id is @locationId or a location under it.
        /// </summary>
        protected static string InLocation(string locationIdSql)
        {
            return locationIdSql + " IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)";
        }

        /// <summary>
        /// The text of a CustomText row in the request's language, or in English where it has
        /// none.
        /// </summary>
        protected static string Text(string textIdSql, WcfReportRequestData request)
        {
            string language = CultureInfo.GetCultureInfo(request.CultureName).TwoLetterISOLanguageName;
            language = TextLanguages.Contains(language) ? language : "en";
            return $"(SELECT COALESCE(ct.{language}, ct.en) FROM CustomText ct WHERE ct.ID = {textIdSql})";
        }

        /// <summary>
        /// Adds a node for the column under parent and gives it back; display selects it.
        /// </summary>
        protected static ReportTreeNode AddNode(ReportTreeNode parent, ReportHeadersEnum header, ReportFilterInfo filterInfo = null, bool display = true)
        {
            var node = new ReportTreeNode(parent, header, display, 1f, filterInfo);
            parent.Children.Add(node);
            return node;
        }

        /// <summary>
        /// The tree the tool reports start from: the tool, where it is kept, and whom it is issued
        /// to since when, filtered by employee and by time.
        /// </summary>
        protected static ReportTreeNode CreateToolNodes(WcfReportRequestData request)
        {
            var root = new ReportTreeNode();
            AddNode(root, ReportHeadersEnum.ToolID);
            AddNode(root, ReportHeadersEnum.PartNumber_US);
            AddNode(root, ReportHeadersEnum.ToolDescription);
            AddNode(root, ReportHeadersEnum.SerialNumber_US);
            AddNode(root, ReportHeadersEnum.ToolStorageLocation);
            AddNode(root, ReportHeadersEnum.EmployeeDisplayName, new ReportListFilter(ReportHeadersEnum.EmployeeDisplayName, request));
            AddNode(root, ReportHeadersEnum.IssuedTime, new ReportDateTimeFilter(true, false));
            return root;
        }

        /// <summary>
        /// The names of count parameters from baseName, e.g. "@action0, @action1" for the IN list
        /// of a condition; AddParameters adds them.
        /// </summary>
        protected static string ParameterList(string baseName, int count)
        {
            return string.Join(", ", Enumerable.Range(0, count).Select(i => "@" + baseName + i));
        }

        protected static void AddParameters(List<DbParameter> parameters, string baseName, IEnumerable<int> values)
        {
            parameters.AddRange(values.Select((value, i) => DalFactory.GetDbParameter("@" + baseName + i, SqlDbType.Int, value)));
        }

        internal override List<string[]> GetReportData(WcfReportRequestData request, DbConnection dbConnection)
        {
            List<ReportHeader> headers = GetReportHeaders(true, false, out _);
            var rows = new List<string[]>();
            if (headers.Count == 0)
            {
                return rows;
            }

            var (filters, parameters) = GetSqlFilters();
            filters.Insert(0, LocationFilter);
            parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, request.CurrentLocationId));
            if (DeactivatedColumn != null && headers.All(h => h.Name != ReportHeadersEnum.BooleanDeleted))
            {
                filters.Add(DeactivatedColumn + " = 0");
            }
            AddKindFilters(filters, parameters);

            string query = "SELECT " + string.Join(", ", headers.Select(h => mColumns[h.Name])) + "\n" + FromClause +
                "\nWHERE (" + string.Join(") AND (", filters) + ")\nORDER BY " + OrderBy;

            CultureInfo culture = CultureInfo.GetCultureInfo(request.CultureName);
            TimeZoneInfo timeZone = request.TimeZoneId == TimeZoneInfo.Local.Id ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(request.TimeZoneId);
            using (DbCommand command = DalFactory.GetDbCommand(query, dbConnection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(headers.Select((h, i) => FormatCell(reader.GetValue(i), GetDisplayType(h.Name), culture, timeZone)).ToArray());
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The text the data grid reads back with the column type's converter: times in the
        /// request's time zone, yes/no as True/False, enum ids as the enum's text.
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
            if (columnType.IsEnum)
            {
                return TypeDescriptor.GetConverter(columnType).ConvertToString(null, culture, Enum.ToObject(columnType, Convert.ToInt32(value)));
            }
            return Convert.ToString(value, culture);
        }
    }
}
