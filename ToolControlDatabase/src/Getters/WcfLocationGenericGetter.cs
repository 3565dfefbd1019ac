using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads location generics (named sub-locations such as "Bench 1" that templates and kits
    /// refer to).
    /// </summary>
    public class WcfLocationGenericGetter : AbstractGetter<WcfLocationGeneric>
    {
        public override string Table { get; } = "LocationGenerics";

        protected override string LocalAlias { get; } = "lg";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Name", "Types" };

        public WcfLocationGenericGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override WcfLocationGeneric ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfLocationGeneric(id, ReadString(dr, "Name"), (LocationGenericTypes)ReadInt(dr, "Types"));
            }
            return null;
        }
    }
}
