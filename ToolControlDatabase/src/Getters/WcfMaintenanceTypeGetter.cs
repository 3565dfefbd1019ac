using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads maintenance types with their names.
    /// </summary>
    public class WcfMaintenanceTypeGetter : AbstractGetter<WcfMaintenanceType>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;

        public override string Table { get; } = "MaintenanceTypes";

        protected override string LocalAlias { get; } = "mtyp";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID" };

        public WcfMaintenanceTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}.CustomTextID");
            return new List<IQueryBuilder> { mWcfCustomTextGetter };
        }

        public override WcfMaintenanceType ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfMaintenanceType
                {
                    Id = id,
                    CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr)
                };
            }
            return null;
        }
    }
}
