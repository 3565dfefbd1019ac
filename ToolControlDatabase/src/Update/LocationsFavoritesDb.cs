/*
 * Writes rows of the LocationsFavorites table, which pairs a LocationID with a FavoriteID, on a
 * connection supplied by the caller. Each WcfIdRelation maps Id1 to LocationID and Id2 to
 * FavoriteID, for single inserts, bulk inserts through a DataTable, and deletes in which -1 stands
 * for any value.
 */
namespace ToolControlDatabase.Update
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using ToolControlSystem.Interfaces;
    using ToolControlSystem.Wcf;
    using static ToolControlDatabase.DalFactory;

    /// <summary>Class to do updates on LocationsFavorites table.</summary>
    public class LocationsFavoritesDb
        : IDbUpdater<WcfIdRelation>
        , IDbUpdaterBulk<WcfIdRelation>
        , IDbDelete<WcfIdRelation>
    {
        #region Member variables

        /// <summary>
        /// Supplied by the caller, which must open it beforehand; this class does not open or
        /// dispose it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        #endregion
        #region Public interface

        /// <summary>Class constructor</summary>
        /// <param name="dbConnection"></param>
        public LocationsFavoritesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }



        /// <summary>Adds one locationsFavorites record to the database.</summary>
        /// <param name="locationFavorite"></param>
        public void Add(WcfIdRelation locationFavorite)
        {
            using (var command =
                GetDbCommand($@"INSERT INTO LocationsFavorites (LocationID, FavoriteID)
            VALUES (@locationId, @favoriteId)", mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@locationId", System.Data.SqlDbType.Int, locationFavorite.Id1));
                command.Parameters.Add(GetDbParameter("@favoriteId", System.Data.SqlDbType.Int, locationFavorite.Id2));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>Adds a list of locationsFavorites to the database.</summary>
        /// <param name="locationsFavorites"></param>
        public void Add(List<WcfIdRelation> locationsFavorites)
        {
            // The columns carry the table's column names, holding Id1 and Id2 in the same order as
            // the single Add; an empty list produces an empty table that is still passed to
            // BulkInsert.
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("FavoriteID", typeof(int));

                for (int i = 0; i < locationsFavorites.Count; i++)
                {
                    dt.Rows.Add(locationsFavorites[i].Id1
                    , locationsFavorites[i].Id2);
                }
                BulkInsert(mDbConnection, "LocationsFavorites", dt);
            }
        }

        /// <summary>Deletes a locationFavorite from the database.</summary>
        /// <param name="locationFavorite"></param>
        public void Delete(WcfIdRelation locationFavorite)
        {
            // -1 in either id means no condition on that column; with both -1 the WHERE clause
            // would be empty, so the method returns without deleting. E.g. Id1 = 4, Id2 = -1
            // builds "DELETE FROM LocationsFavorites where LocationID = @locationId" and removes
            // every favorite of location 4.
            if (locationFavorite.Id1 == -1 && locationFavorite.Id2 == -1)
            {
                return;
            }

            var deleteFilters = new List<string>();
            if (locationFavorite.Id1 != -1)
            {
                deleteFilters.Add("LocationID = @locationId");
            }
            if (locationFavorite.Id2 != -1)
            {
                deleteFilters.Add("FavoriteID = @favoriteId");
            }

            // Only the filter text is formatted in; the id values themselves are sent as
            // parameters.
            using (var cmd = GetDbCommand($@"DELETE FROM LocationsFavorites where {string.Join(" AND ", deleteFilters)}", mDbConnection))
            {
                cmd.Parameters.Add(GetDbParameter("@locationId", System.Data.SqlDbType.Int, locationFavorite.Id1));
                cmd.Parameters.Add(GetDbParameter("@favoriteId", System.Data.SqlDbType.Int, locationFavorite.Id2));

                cmd.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
