/*
 * Loads the Pockets table into Pocket objects, each holding a pocket ID, a drawer number and its
 * X, Y, Width and Height values. It uses an open connection that the caller supplies. GetListOfAll
 * reads all rows and maps them one at a time through ExtractFromDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    internal class PocketDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public PocketDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<Pocket> GetListOfAll()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM Pockets", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<Pocket> list = new List<Pocket>();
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
        private static Pocket ExtractFromDataReader(DbDataReader dr)
        {
            // Only Tolerance may be NULL, and then it becomes null. The ID, drawer and position
            // and size columns must hold values, or Convert.ToInt32 throws and the whole list is
            // lost.
            var result = new Pocket()
            {
                PocketID = Convert.ToInt32(dr["PocketId"]),
                Drawer = Convert.ToInt32(dr["Drawer"]),
                X = Convert.ToInt32(dr["X"]),
                Y = Convert.ToInt32(dr["Y"]),
                Width = Convert.ToInt32(dr["Width"]),
                Height = Convert.ToInt32(dr["Height"]),
                Tolerance = Convert.IsDBNull(dr["Tolerance"]) ? (int?)null : Convert.ToInt32(dr["Tolerance"])
            };
            
            return result;
        }
        #endregion
    }
}
