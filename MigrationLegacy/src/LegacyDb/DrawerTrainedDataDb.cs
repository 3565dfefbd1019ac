/*
 * Reads the DrawersTrained table into DrawerTrainedData objects, one per row, over an open
 * connection that the caller supplies and owns. It uses the same pattern as the other table
 * readers: select all columns, loop over the reader, and map each row with a static method.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    internal class DrawerTrainedDataDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public DrawerTrainedDataDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<DrawerTrainedData> GetListOfAll()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM DrawersTrained", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<DrawerTrainedData> list = new List<DrawerTrainedData>();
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
        private static DrawerTrainedData ExtractFromDataReader(DbDataReader dr)
        {
            // The three trained flags go through Convert.ToBoolean, which accepts the bool value
            // of a bit column. A NULL there, or in DrawerId, throws, while a NULL NumTools becomes
            // null.
            var result = new DrawerTrainedData()
            {
                DrawerID = Convert.ToInt32(dr["DrawerId"]),
                CamerasTrained = Convert.ToBoolean(dr["CamerasTrained"]),
                AbsentSigTrained = Convert.ToBoolean(dr["AbsentSigTrained"]),
                PresentSigTrained = Convert.ToBoolean(dr["PresentSigTrained"]),
                NumTools = Convert.IsDBNull(dr["NumTools"]) ? (int?)null : Convert.ToInt32(dr["NumTools"])
            };

            return result;
        }
        #endregion
    }
}
