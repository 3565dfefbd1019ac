using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads units with their names.
    /// </summary>
    public class WcfUnitGetter : AbstractGetter<WcfUnit>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;

        public override string Table { get; } = "Units";

        protected override string LocalAlias { get; } = "un";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "AllowDecimals" };

        public WcfUnitGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}.CustomTextID");
            return new List<IQueryBuilder> { mWcfCustomTextGetter };
        }

        /// <summary>
        /// The issue unit of the master tool, or null when it has none. The cache of user-defined
        /// fields is not needed to read it and may be null.
        /// </summary>
        public WcfUnit GetByMasterToolId(int masterToolId, IUserDefinedFieldCacheProvider udfCache = null)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ID = (SELECT IssueUnit FROM MasterTools WHERE MasterTools.ID = @masterToolId)" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId) }).FirstOrDefault();
        }

        public override WcfUnit ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfUnit
                {
                    Id = id,
                    AllowDecimals = ReadBoolean(dr, "AllowDecimals"),
                    CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr)
                };
            }
            return null;
        }
    }
}
