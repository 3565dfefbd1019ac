using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads maintenance plans of master tools, each named by its maintenance type's text.
    /// </summary>
    public class WcfMasterMaintenanceGetter : AbstractGetter<WcfMasterMaintenance>
    {
        private WcfCustomTextGetter mCustomTextGetter;

        public override string Table { get; } = "MasterMaintenance";

        protected override string LocalAlias { get; } = "mm";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "MasterToolID", "MaintenanceTypeID", "OverdueDays", "OverdueMaintCycles", "OverdueUses", "OverdueIssues",
            "WarningDays", "WarningMaintCycles", "WarningUses", "WarningIssues", "InitialOverdueDays"
        };

        public WcfMasterMaintenanceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}_mty.CustomTextID");
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN MaintenanceTypes AS {Alias}_mty ON {Alias}_mty.ID = {Alias}.MaintenanceTypeID"),
                mCustomTextGetter
            };
        }

        public List<WcfMasterMaintenance> FilterByMasterToolId(int masterToolId)
        {
            return Get(GetDbQuery($"{Alias}.MasterToolID = @masterToolId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId) });
        }

        public override WcfMasterMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfMasterMaintenance
            {
                Id = id.Value,
                MasterToolId = ReadInt(dr, "MasterToolID"),
                MaintenanceTypeId = ReadInt(dr, "MaintenanceTypeID"),
                CustomText = mCustomTextGetter.ExtractFromDataReader(dr),
                OverdueDays = ReadNullableInt(dr, "OverdueDays"),
                OverdueMaintCycles = ReadNullableInt(dr, "OverdueMaintCycles"),
                OverdueUses = ReadNullableInt(dr, "OverdueUses"),
                OverdueIssues = ReadNullableInt(dr, "OverdueIssues"),
                WarningDays = ReadNullableInt(dr, "WarningDays"),
                WarningMaintCycles = ReadNullableInt(dr, "WarningMaintCycles"),
                WarningUses = ReadNullableInt(dr, "WarningUses"),
                WarningIssues = ReadNullableInt(dr, "WarningIssues"),
                InitialOverdueDays = ReadNullableInt(dr, "InitialOverdueDays")
            };
        }
    }
}
