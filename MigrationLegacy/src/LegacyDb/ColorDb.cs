/*
 * Reads every row of the Colors table into a list of Color objects over a connection the caller
 * supplies. GetListOfAll runs one query, walks the reader row by row and hands each row to
 * ExtractFromDataReader, which maps columns to properties. The connection is only stored here and
 * never opened or closed, so it must already be open; LegacyDataDb.Read passes the same connection
 * to all of these table readers.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    internal class ColorDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public ColorDb(SqlConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<Color> GetListOfAll()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM Colors", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<Color> list = new List<Color>();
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
        private static Color ExtractFromDataReader(DbDataReader dr)
        {
            // Hue, Saturation, Intensity and Amount map a NULL column to null. colorID, Type and
            // ToolRegionId are converted directly, so a NULL in any of them makes Convert.ToInt32
            // throw and abandons the whole list.
            var result = new Color()
            {
                ColorID = Convert.ToInt32(dr["colorID"]),
                Hue = Convert.IsDBNull(dr["hue"]) ? (int?)null : Convert.ToInt32(dr["hue"]),
                Saturation = Convert.IsDBNull(dr["saturation"]) ? (int?)null : Convert.ToInt32(dr["saturation"]),
                Intensity = Convert.IsDBNull(dr["intensity"]) ? (int?)null : Convert.ToInt32(dr["intensity"]),
                Amount = Convert.IsDBNull(dr["amount"]) ? (int?)null : Convert.ToInt32(dr["amount"]),
                Type = Convert.ToInt32(dr["Type"]),
                ToolRegionId = Convert.ToInt32(dr["ToolRegionId"])
            };

            return result;
        }
        #endregion
    }
}
