/*
 * Loads all rows of the CombinedMaintenance table into CombinedMaintenance objects, using an
 * already open connection that the caller owns. GetListOfAll maps rows in the order the server
 * returns them through ExtractFromDataReader. The reader is disposed before the method returns, so
 * the next query on the same connection can run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    internal class CombinedMaintenanceDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public CombinedMaintenanceDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<CombinedMaintenance> GetListOfAll()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM CombinedMaintenance", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<CombinedMaintenance> list = new List<CombinedMaintenance>();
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
        private static CombinedMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            // DueDate and the three counters stay null when their column is NULL. ToolId and Type
            // are required, and a NULL there throws from Convert.ToInt32. DueDate keeps the date
            // and time the column holds, through Convert.ToDateTime.
            var result = new CombinedMaintenance()
            {
                ToolId = Convert.ToInt32(dr["ToolId"]),
                Type = Convert.ToInt32(dr["Type"]),
                DueDate = Convert.IsDBNull(dr["DueDate"]) ? (DateTime?)null : Convert.ToDateTime(dr["DueDate"]),
                Interval = Convert.IsDBNull(dr["Interval"]) ? (int?)null : Convert.ToInt32(dr["Interval"]),
                Uses = Convert.IsDBNull(dr["Uses"]) ? (int?)null : Convert.ToInt32(dr["Uses"]),
                Interval2 = Convert.IsDBNull(dr["Interval2"]) ? (int?)null : Convert.ToInt32(dr["Interval2"])
            };

            return result;
        }
        #endregion
    }
}
