using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads scheduled reports (a standard or custom report sent on a schedule to an employee or
    /// a group, for a location).
    /// </summary>
    public class WcfScheduledReportGetter : AbstractGetter<WcfScheduledReport>
    {
        public override string Table { get; } = "ScheduledReports";

        protected override string LocalAlias { get; } = "srep";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "LocationID", "Description", "ReportStandardID", "ReportCustomID", "AttachmentType", "DestEmployeeID", "DestGroupID",
            "Language", "DateTimeFormat", "TimeZoneID", "TimeOfDayMinutes", "DayOfWeek", "DayOfMonth"
        };

        public WcfScheduledReportGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public List<WcfScheduledReport> FilterByDestinationGroupId(int groupId)
        {
            return Filter($"{Alias}.DestGroupID = @id", groupId);
        }

        /// <summary>
        /// The reports sent to the employee, directly or through one of the employee's groups.
        /// </summary>
        public List<WcfScheduledReport> FilterByReceivingEmployeeId(int employeeId)
        {
            return Filter($"({Alias}.DestEmployeeID = @id OR {Alias}.DestGroupID IN (SELECT GroupId FROM Employees_Groups WHERE EmployeeId = @id))", employeeId);
        }

        /// <summary>
        /// The reports for the location or any location below it.
        /// </summary>
        public List<WcfScheduledReport> FilterByLocationIncludeDescendants(int locationId)
        {
            return Filter($"{Alias}.LocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id)", locationId);
        }

        private List<WcfScheduledReport> Filter(string filter, int id)
        {
            return Get(GetDbQuery(new List<string> { filter }), new List<DbParameter> { DalFactory.GetDbParameter("@id", SqlDbType.Int, id) });
        }

        public override WcfScheduledReport ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                int? standard = ReadNullableInt(dr, "ReportStandardID");
                return new WcfScheduledReport
                {
                    Id = id,
                    LocationId = ReadInt(dr, "LocationID"),
                    Description = ReadString(dr, "Description"),
                    ReportStandardId = standard == null ? (ReportTypes?)null : (ReportTypes)standard.Value,
                    ReportCustomId = ReadNullableInt(dr, "ReportCustomID"),
                    AttachmentType = (ReportAttachmentTypes)ReadInt(dr, "AttachmentType"),
                    DestEmployeeId = ReadNullableInt(dr, "DestEmployeeID"),
                    DestGroupId = ReadNullableInt(dr, "DestGroupID"),
                    Language = (Languages)ReadInt(dr, "Language"),
                    DateTimeFormat = ReadString(dr, "DateTimeFormat"),
                    TimeZoneId = ReadString(dr, "TimeZoneID"),
                    TimeOfDayMinutes = ReadInt(dr, "TimeOfDayMinutes"),
                    DayOfWeek = ReadNullableInt(dr, "DayOfWeek"),
                    DayOfMonth = ReadNullableInt(dr, "DayOfMonth")
                };
            }
            return null;
        }
    }
}
