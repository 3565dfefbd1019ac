using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the maintenance state of tools, one row per tool and maintenance plan.
    /// </summary>
    public class WcfToolMaintenanceGetter : AbstractGetter<WcfToolMaintenance>
    {
        public override string Table { get; } = "ToolMaintenance";

        protected override string LocalAlias { get; } = "tm";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ToolID", "MasterMaintenanceID", "DateLastMaintenance", "Cycles", "Uses", "Issues", "DueDate", "WarningDate"
        };

        public WcfToolMaintenanceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_ToolID, " + Alias + "_MasterMaintenanceID";

        public List<WcfToolMaintenance> FilterByToolId(int toolId)
        {
            return Get(GetDbQuery($"{Alias}.ToolID = @toolId"), new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) });
        }

        public WcfToolMaintenance GetByToolIdAndMasterMaintenanceId(int toolId, int masterMaintenanceId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ToolID = @toolId", $"{Alias}.MasterMaintenanceID = @masterMaintenanceId" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId),
                    DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, masterMaintenanceId)
                }).FirstOrDefault();
        }

        public override WcfToolMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            var toolId = ReadNullableInt(dr, "ToolID");
            if (toolId == null)
                return null;

            return new WcfToolMaintenance
            {
                ToolId = toolId.Value,
                MasterMaintenanceId = ReadInt(dr, "MasterMaintenanceID"),
                DateLastMaintenance = ReadNullableDateTime(dr, "DateLastMaintenance"),
                Cycles = (uint?)ReadNullableInt(dr, "Cycles"),
                Uses = (uint?)ReadNullableInt(dr, "Uses"),
                Issues = (uint?)ReadNullableInt(dr, "Issues"),
                DueDate = ReadNullableDateTime(dr, "DueDate"),
                WarningDate = ReadNullableDateTime(dr, "WarningDate")
            };
        }
    }
}
