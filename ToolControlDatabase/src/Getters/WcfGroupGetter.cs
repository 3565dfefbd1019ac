using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads employee groups.
    /// </summary>
    public class WcfGroupGetter : AbstractGetter<WcfGroup>
    {
        public override string Table { get; } = "Groups";

        protected override string LocalAlias { get; } = "grp";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Deactivated", "Name", "HomeLocationID" };

        public WcfGroupGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// The group with the name (compared as the column's collation does), or null.
        /// </summary>
        public WcfGroup GetByName(string name)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.Name = @name" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty) }).FirstOrDefault();
        }

        /// <summary>
        /// The groups whose home location is the location or below it.
        /// </summary>
        public List<WcfGroup> FilterByHomeLocationAncestor(int locationId)
        {
            return Get(GetDbQuery(new List<string> { HomeBelowFilter }),
                new List<DbParameter> { DalFactory.GetDbParameter("@ancestorId", SqlDbType.Int, locationId) });
        }

        /// <summary>
        /// The group when its home location is the location or below it, else null.
        /// </summary>
        public WcfGroup GetByIdAndHomeLocationAncestor(int groupId, int locationId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ID = @groupId", HomeBelowFilter }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId),
                    DalFactory.GetDbParameter("@ancestorId", SqlDbType.Int, locationId)
                }).FirstOrDefault();
        }

        private string HomeBelowFilter => $"{Alias}.HomeLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @ancestorId)";

        public override WcfGroup ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfGroup
                {
                    Id = id,
                    Deactivated = ReadBoolean(dr, "Deactivated"),
                    Name = ReadString(dr, "Name"),
                    HomeLocationId = ReadInt(dr, "HomeLocationID")
                };
            }
            return null;
        }
    }
}
