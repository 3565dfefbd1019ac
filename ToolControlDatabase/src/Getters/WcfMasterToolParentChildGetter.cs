using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads kit templates: which master tools a kit master tool holds, where and how many.
    /// </summary>
    public class WcfMasterToolParentChildGetter : AbstractGetter<WcfMasterToolParentChild>
    {
        public override string Table { get; } = "MasterToolsParentChild";

        protected override string LocalAlias { get; } = "mtpc";

        protected override List<string> ColumnNames { get; } = new List<string> { "ParentId", "ChildId", "MinQuantity", "ReloadQuantity", "LocationGenericsId" };

        public WcfMasterToolParentChildGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_ParentId, " + Alias + "_ChildId";

        public List<WcfMasterToolParentChild> FilterByParentId(int parentId)
        {
            return Filter("ParentId", parentId);
        }

        public List<WcfMasterToolParentChild> FilterByChildId(int childId)
        {
            return Filter("ChildId", childId);
        }

        public List<WcfMasterToolParentChild> FilterByLocationGenericsId(int locationGenericsId)
        {
            return Filter("LocationGenericsId", locationGenericsId);
        }

        private List<WcfMasterToolParentChild> Filter(string column, int value)
        {
            return Get(GetDbQuery($"{Alias}.{column} = @value"), new List<DbParameter> { DalFactory.GetDbParameter("@value", SqlDbType.Int, value) });
        }

        public override WcfMasterToolParentChild ExtractFromDataReader(DbDataReader dr)
        {
            var parentId = ReadNullableInt(dr, "ParentId");
            if (parentId == null)
                return null;

            return new WcfMasterToolParentChild(parentId.Value, ReadInt(dr, "ChildId"), ReadNullableInt(dr, "LocationGenericsId"),
                ReadDecimal(dr, "MinQuantity"), ReadNullableDecimal(dr, "ReloadQuantity"));
        }
    }
}
