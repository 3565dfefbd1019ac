using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the signature constants of master tools, keyed by master tool.
    /// </summary>
    public class WcfMasterToolDataGetter : AbstractGetter<WcfMasterToolData>
    {
        public override string Table { get; } = "MasterToolsData";

        protected override string LocalAlias { get; } = "mtd";

        protected override List<string> ColumnNames { get; } = new List<string> { "MasterToolID", "SignatureConstants" };

        public WcfMasterToolDataGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_MasterToolID";

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter>(Alias + ".MasterToolID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };
        }

        public override WcfMasterToolData ExtractFromDataReader(DbDataReader dr)
        {
            var masterToolId = ReadNullableInt(dr, "MasterToolID");
            if (masterToolId == null)
                return null;

            return new WcfMasterToolData { MasterToolId = masterToolId.Value, SignatureConstants = ReadString(dr, "SignatureConstants") };
        }
    }
}
