/*
 * Reads all ToolRegions rows into ToolRegion objects through an open connection that the caller
 * owns. It follows the same query, loop and per-row mapper pattern as the other table readers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    internal class ToolRegionDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public ToolRegionDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<ToolRegion> GetListOfAll()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM ToolRegions", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<ToolRegion> list = new List<ToolRegion>();
                    while (dr.Read())
                    {
                        list.Add(ExtractFromDataReader(dr));
                    }
                    return list;
                }
            }
        }
        #endregion

        #region private methods
        private static ToolRegion ExtractFromDataReader(DbDataReader dr)
        {
            // cameraID is required, and Convert.ToInt32 throws when it is NULL. camera, pixelCount
            // and PocketId map a NULL column to null, so a region can be read with no pocket ID at
            // all.
            var result = new ToolRegion()
            {
                CameraID = Convert.ToInt32(dr["cameraID"]),
                Camera = Convert.IsDBNull(dr["camera"]) ? (int?)null : Convert.ToInt32(dr["camera"]),
                PixelCount = Convert.IsDBNull(dr["pixelCount"]) ? (int?)null : Convert.ToInt32(dr["pixelCount"]),
                PocketID = Convert.IsDBNull(dr["PocketId"]) ? (int?)null : Convert.ToInt32(dr["PocketId"])
            };

            return result;
        }
        #endregion
    }
}
