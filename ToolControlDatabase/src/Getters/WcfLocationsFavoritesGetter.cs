using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads location favorites as relations: Id1 the location that holds the favorite, Id2 the
    /// favorite location.
    /// </summary>
    public class WcfLocationsFavoritesGetter : AbstractGetter<WcfIdRelation>
    {
        public override string Table { get; } = "LocationsFavorites";

        protected override string LocalAlias { get; } = "lfav";

        protected override List<string> ColumnNames { get; } = new List<string> { "LocationID", "FavoriteID" };

        public WcfLocationsFavoritesGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => $"{Alias}_LocationID, {Alias}_FavoriteID";

        /// <summary>
        /// The key is the location holding the favorites (all of its favorites match).
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".LocationID = @locationId", DalFactory.GetDbParameter("@locationId", SqlDbType.Int, key))
            };
        }

        /// <summary>
        /// The favorites the location holds.
        /// </summary>
        public List<WcfIdRelation> FilterByLocationId(int locationId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.LocationID = @locationId" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) });
        }

        /// <summary>
        /// The favorites held by the location and by every location above it.
        /// </summary>
        public List<WcfIdRelation> FilterByLocationTreeBranch(int locationId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.LocationID IN (SELECT Ancestor FROM LocationsClosure WHERE Descendant = @locationId)" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) });
        }

        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "LocationID") is int locationId)
            {
                return new WcfIdRelation { Id1 = locationId, Id2 = ReadInt(dr, "FavoriteID") };
            }
            return null;
        }
    }
}
