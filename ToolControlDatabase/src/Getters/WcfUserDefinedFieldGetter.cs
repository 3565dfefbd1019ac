/*
 * Reads user-defined field definitions from the UserDefinedFields table, joins each row to its
 * custom name text, and turns each row into a WcfUserDefinedField. GetJoinedGetters creates the
 * joined text getter, and ExtractFromDataReader then reads that same getter for each row.
 * Extraction therefore depends on the join setup having run first.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    public class WcfUserDefinedFieldGetter : AbstractGetter<WcfUserDefinedField>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;
        /// <summary>
        /// This field is static, so the count grows across all instances for the life of the
        /// process and shows in each log line.
        /// </summary>
        private static int mDebugCount;

        public override string Table { get; } = "UserDefinedFields";

        protected override string LocalAlias { get; } = "udf";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "TargetTable",
            "DataType"
        };

        public WcfUserDefinedFieldGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Text rows are matched to this alias's NameTextID column.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}.NameTextID");
            return new List<IQueryBuilder> { mWcfCustomTextGetter };
        }

        public List<WcfUserDefinedField> FilterByTargetTable(UserDefinedFieldTargets targetTable)
        {
            Common.Log.Write($"qrs debug: loading udf info for master tools: count = {mDebugCount++}");
            // The enum's integer value is bound as a parameter instead of being written into the
            // SQL text.
            return Get(GetDbQuery(new List<string> { $"{Alias}.TargetTable = @targetTable" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@targetTable", SqlDbType.Int, (int)targetTable) });
        }

        public override WcfUserDefinedField ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID yields null instead of a field. Any field that is built starts with Delete
            // set to false.
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfUserDefinedField
                {
                    ID = id,
                    TargetTable = (UserDefinedFieldTargets)ReadInt(dr, "TargetTable"),
                    DataType = (UserDefinedFieldDataTypes)ReadInt(dr, "DataType"),
                    NameText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
                    Delete = false
                };
            }
            return null;
        }
    }
}
