using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads locations with their tag (Tags.LocationId) and contact employee (LocationsContacts).
    /// </summary>
    public class WcfLocationGetter : AbstractGetter<WcfLocation>
    {
        public override string Table { get; } = "Locations";

        protected override string LocalAlias { get; } = "loc";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "CustomerID", "Name", "TemplateID", "LocationType", "Notes"
        };

        public WcfLocationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags AS {Alias}_tg ON {Alias}_tg.LocationId = {Alias}.ID", $"{Alias}_tg.Tag AS {Alias}_Tag"),
                new BasicQueryBuilder($"LEFT JOIN LocationsContacts AS {Alias}_lc ON {Alias}_lc.LocationID = {Alias}.ID", $"{Alias}_lc.EmployeeID AS {Alias}_ContactId")
            };
        }

        /// <summary>
        /// Null when no location has the customer id.
        /// </summary>
        public WcfLocation GetByCustomerId(string customerId)
        {
            return Get(GetDbQuery($"{Alias}.CustomerID = @customerId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId) }).FirstOrDefault();
        }

        /// <summary>
        /// The parent of the location, or null for the root and unknown locations.
        /// </summary>
        public WcfLocation GetByChildLocationId(int childLocationId)
        {
            return Get(GetDbQuery($"{Alias}.ID IN (SELECT Ancestor FROM LocationsClosure WHERE Descendant = @childId AND Depth = 1)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@childId", SqlDbType.Int, childLocationId) }).FirstOrDefault();
        }

        public override WcfLocation ExtractFromDataReader(DbDataReader dr)
        {
            return ExtractFromDataReader(dr, ReadNullableInt(dr, "ID"));
        }

        /// <summary>
        /// A null id (no row on a left join) gives null.
        /// </summary>
        internal WcfLocation ExtractFromDataReader(DbDataReader dr, int? id)
        {
            if (!id.HasValue)
                return null;

            return new WcfLocation((LocationTypes)ReadInt(dr, "LocationType"))
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                CustomerId = ReadString(dr, "CustomerID"),
                Name = ReadString(dr, "Name"),
                TemplateId = ReadNullableInt(dr, "TemplateID"),
                Notes = ReadString(dr, "Notes"),
                Tag = ReadString(dr, "Tag"),
                ContactId = ReadNullableInt(dr, "ContactId")
            };
        }
    }
}
