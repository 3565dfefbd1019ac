using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads tools in process (a tool or personal tool away for a process such as repair, with
    /// the employee responsible), with the display names of the location and employees involved.
    /// </summary>
    public class WcfToolInProcessGetter : AbstractGetter<WcfToolInProcess>
    {
        public override string Table { get; } = "ToolsInProcess";

        protected override string LocalAlias { get; } = "tip";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "ToolID", "PersonalToolID", "TrackingID", "StartTime", "OriginatorID", "LocationID", "RespEmpID", "Compartment", "DestLocationId", "DestEmpId"
        };

        public WcfToolInProcessGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Locations AS {Alias}_loc ON {Alias}_loc.ID = {Alias}.LocationID", $"{Alias}_loc.Name AS {Alias}_LocationName"),
                new BasicQueryBuilder($"LEFT JOIN Employees AS {Alias}_orig ON {Alias}_orig.ID = {Alias}.OriginatorID", $"{Alias}_orig.DisplayName AS {Alias}_OriginatorName"),
                new BasicQueryBuilder($"LEFT JOIN Employees AS {Alias}_resp ON {Alias}_resp.ID = {Alias}.RespEmpID", $"{Alias}_resp.DisplayName AS {Alias}_RespEmpName"),
                new BasicQueryBuilder($"LEFT JOIN Employees AS {Alias}_dest ON {Alias}_dest.ID = {Alias}.DestEmpId", $"{Alias}_dest.DisplayName AS {Alias}_DestEmpName"),
                new BasicQueryBuilder($"LEFT JOIN IssuedTools AS {Alias}_it ON {Alias}_it.ToolID = {Alias}.ToolID",
                    $"{Alias}_it.EmployeeID AS {Alias}_IssuedEmpId, {Alias}_iemp.DisplayName AS {Alias}_IssuedEmpName",
                    $"LEFT JOIN Employees AS {Alias}_iemp ON {Alias}_iemp.ID = {Alias}_it.EmployeeID")
            };
        }

        public List<WcfToolInProcess> FilterByTrackingId(int trackingId)
        {
            return Filter($"{Alias}.TrackingID = @id", trackingId);
        }

        public WcfToolInProcess GetByToolId(int toolId)
        {
            return Filter($"{Alias}.ToolID = @id", toolId).FirstOrDefault();
        }

        public WcfToolInProcess GetByPersonalToolId(int personalToolId)
        {
            return Filter($"{Alias}.PersonalToolID = @id", personalToolId).FirstOrDefault();
        }

        private List<WcfToolInProcess> Filter(string filter, int id)
        {
            return Get(GetDbQuery(new List<string> { filter }), new List<DbParameter> { DalFactory.GetDbParameter("@id", SqlDbType.Int, id) });
        }

        public override WcfToolInProcess ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                int? issuedEmpId = ReadNullableInt(dr, "IssuedEmpId");
                return new WcfToolInProcess
                {
                    Id = id,
                    ToolID = ReadNullableInt(dr, "ToolID"),
                    PersonalToolID = ReadNullableInt(dr, "PersonalToolID"),
                    TrackingID = ReadNullableInt(dr, "TrackingID"),
                    StartTime = ReadDateTime(dr, "StartTime"),
                    OriginatorID = ReadInt(dr, "OriginatorID"),
                    LocationId = ReadInt(dr, "LocationID"),
                    RespEmpId = ReadInt(dr, "RespEmpID"),
                    Compartment = ReadNullableInt(dr, "Compartment"),
                    DestLocationId = ReadNullableInt(dr, "DestLocationId"),
                    DestEmpId = ReadNullableInt(dr, "DestEmpId"),
                    LocationDisplayName = ReadString(dr, "LocationName"),
                    OriginatorDisplayName = ReadString(dr, "OriginatorName"),
                    RespEmpDisplayName = ReadString(dr, "RespEmpName"),
                    DestEmpDisplayName = ReadString(dr, "DestEmpName"),
                    IssuedToEmp = issuedEmpId == null ? null : new WcfNameId(issuedEmpId.Value, ReadString(dr, "IssuedEmpName"))
                };
            }
            return null;
        }
    }
}
