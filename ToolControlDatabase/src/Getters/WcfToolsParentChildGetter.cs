using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the kit links between tools, keyed by the child tool.
    /// </summary>
    public class WcfToolsParentChildGetter : AbstractGetter<WcfToolsParentChild>
    {
        public override string Table { get; } = "ToolsParentChild";

        protected override string LocalAlias { get; } = "tpc";

        protected override List<string> ColumnNames { get; } = new List<string> { "ParentId", "ChildId", "LocationGenericsId", "TopParentId" };

        public WcfToolsParentChildGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_ChildId";

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter>(Alias + ".ChildId = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tools AS {Alias}_ct ON {Alias}_ct.ID = {Alias}.ChildId", $"{Alias}_ct.MasterToolID AS {Alias}_ChildMasterId")
            };
        }

        public List<WcfToolsParentChild> FilterByParentId(int parentId)
        {
            return Get(GetDbQuery($"{Alias}.ParentId = @parentId"), new List<DbParameter> { DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId) });
        }

        public List<WcfToolsParentChild> FilterByLocationGenericId(int locationGenericId)
        {
            return Get(GetDbQuery($"{Alias}.LocationGenericsId = @locationGenericId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationGenericId", SqlDbType.Int, locationGenericId) });
        }

        /// <summary>
        /// A null child (no row on a left join) gives null.
        /// </summary>
        public override WcfToolsParentChild ExtractFromDataReader(DbDataReader dr)
        {
            var childId = ReadNullableInt(dr, "ChildId");
            if (childId == null)
                return null;

            return new WcfToolsParentChild(ReadInt(dr, "ParentId"), childId, ReadNullableInt(dr, "LocationGenericsId"),
                ReadNullableInt(dr, "ChildMasterId"), ReadNullableInt(dr, "TopParentId"));
        }
    }
}
