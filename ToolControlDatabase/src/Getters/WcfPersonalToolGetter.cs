using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads personal tools (tools an employee owns) with the owner's display name.
    /// </summary>
    public class WcfPersonalToolGetter : AbstractGetter<WcfPersonalTool>
    {
        public override string Table { get; } = "PersonalTools";

        protected override string LocalAlias { get; } = "pt";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "OwnerID", "PartNumber", "Description", "Notes", "StatusFlags" };

        public WcfPersonalToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Employees AS {Alias}_own ON {Alias}_own.ID = {Alias}.OwnerID", $"{Alias}_own.DisplayName AS {Alias}_OwnerName")
            };
        }

        public override WcfPersonalTool ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfPersonalTool
                {
                    Id = id,
                    OwnerId = ReadInt(dr, "OwnerID"),
                    PartNumber = ReadString(dr, "PartNumber"),
                    Description = ReadString(dr, "Description"),
                    Notes = ReadString(dr, "Notes"),
                    StatusFlags = unchecked((ulong)Convert.ToInt64(dr[Alias + "_StatusFlags"])),
                    OwnerDisplayName = ReadString(dr, "OwnerName")
                };
            }
            return null;
        }
    }
}
