using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads default tools: a part number and issue behavior with the master tool it stands for.
    /// </summary>
    public class WcfDefaultToolGetter : AbstractGetter<WcfDefaultTool>
    {
        public override string Table { get; } = "DefaultTools";

        protected override string LocalAlias { get; } = "dt";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "PartNumber", "Description", "MasterIdDefault", "IssueBehavior" };

        public WcfDefaultToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// The first default tool of the part number and issue behavior, or null.
        /// </summary>
        public WcfDefaultTool GetByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            return FilterByPartNumberAndIssueBehavior(partNumber, issueBehavior).FirstOrDefault();
        }

        internal List<WcfDefaultTool> FilterByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.PartNumber = @partNumber", $"{Alias}.IssueBehavior = @issueBehavior" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber),
                    DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, (int)issueBehavior)
                });
        }

        public override WcfDefaultTool ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfDefaultTool(id.Value, ReadString(dr, "PartNumber"), ReadString(dr, "Description"), ReadInt(dr, "MasterIdDefault"),
                (IssueBehavior)ReadInt(dr, "IssueBehavior"));
        }
    }
}
