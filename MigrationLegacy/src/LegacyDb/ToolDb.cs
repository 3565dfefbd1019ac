/*
 * Reads the Tools table into Tool objects, whether or not the database has a ColorTag column.
 * GetListOfAll first asks INFORMATION_SCHEMA whether that column exists. It then runs the full
 * SELECT and passes the answer to the per-row mapper, so the mapper never indexes a missing
 * column. Both queries run on the same open connection, which the caller owns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    internal class ToolDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public ToolDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<Tool> GetListOfAll()
        {
            // The schema check runs before the reader opens, because a connection with an open
            // data reader cannot execute another command.
            bool colorColumnExists = DoesColorTagColumnExist();

            using (SqlCommand cmd = new SqlCommand("SELECT * FROM Tools", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<Tool> list = new List<Tool>();
                    while (dr.Read())
                    {
                        list.Add(ExtractFromDataReader(dr, colorColumnExists));
                    }
                    return list;
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// The query returns exactly one int: 1 when the Tools table has a ColorTag column and 0
        /// otherwise. The cast to int therefore always has a value to unbox.
        /// </summary>
        private bool DoesColorTagColumnExist()
        {
            //Check to see if it's a previous DB or the new ColorTag field exists
            string queryStr = "IF EXISTS\r\n" +
                "                (select column_name from INFORMATION_SCHEMA.columns WHERE table_name = 'Tools' and column_name = 'ColorTag')\r\n" +
                "                SELECT 1 ELSE SELECT 0";

            using (SqlCommand cmd = new SqlCommand(queryStr, mDbConnection))
            {
                int result = (int)cmd.ExecuteScalar();

                return result == 1 ? true : false;
            }           
        }
        
        private static Tool ExtractFromDataReader(DbDataReader dr, bool includeColorTagColumn)
        {
            // ColorTag is null when the column is absent or NULL, and converted otherwise; without
            // the flag, dr["ColorTag"] would throw on older schemas. ToolName and PartNumber have
            // no DBNull check, so a NULL there becomes an empty string. ToolID, Drawer and
            // VerificationRequired throw on NULL.
            var result = new Tool()
            {
                ToolID = Convert.ToInt32(dr["ToolID"]),
                ToolName  = Convert.ToString(dr["ToolName"]),
                PartNumber = Convert.ToString(dr["PartNumber"]), 
                Drawer = Convert.ToInt32(dr["Drawer"]),
                VerificationRequired = Convert.ToBoolean(dr["VerificationRequired"]),
                UserDefined01 = Convert.IsDBNull(dr["UserDefined01"]) ? null : Convert.ToString(dr["UserDefined01"]),
                UserDefined02 = Convert.IsDBNull(dr["UserDefined02"]) ? null : Convert.ToString(dr["UserDefined02"]),
                DefaultPartNumber = Convert.IsDBNull(dr["DefaultPartNumber"]) ? null :  Convert.ToString(dr["DefaultPartNumber"]),
                DefaultToolName = Convert.IsDBNull(dr["DefaultToolName"]) ? null : Convert.ToString(dr["DefaultToolName"]),
                PocketID = Convert.IsDBNull(dr["PocketId"]) ? (int?)null : Convert.ToInt32(dr["PocketId"]),
                Tag = Convert.IsDBNull(dr["Tag"]) ? null : Convert.ToString(dr["Tag"]),
                ImageTimeStamp = Convert.IsDBNull(dr["ImageTimeStamp"]) ? (DateTime?)null : Convert.ToDateTime(dr["ImageTimeStamp"]),
                ColorTag = !includeColorTagColumn ? (int?)null : Convert.IsDBNull(dr["ColorTag"]) ? (int?)null : Convert.ToInt32(dr["ColorTag"])
            };

            return result;
        }
        #endregion
    }
}
