/*
 * Reads every Pallets row into a Pallet object that pairs a child pallet ID with its parent pallet
 * ID. It works over an already open connection that the caller owns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    public class PalletDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        /// <summary>
        /// The constructor is internal, so although the class is public, only code in this
        /// assembly, such as LegacyDataDb, can create one.
        /// </summary>
        internal PalletDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public List<Pallet> GetListOfAll()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM Pallets", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<Pallet> list = new List<Pallet>();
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
        private static Pallet ExtractFromDataReader(DbDataReader dr)
        {
            // Both IDs are required; a NULL in either column makes Convert.ToInt32 throw and loses
            // the whole list.
            var result = new Pallet()
            {
                ChildPalletID = Convert.ToInt32(dr["ChildPalletId"]),
                ParentPalletID = Convert.ToInt32(dr["ParentPalletId"])
            };

            return result;
        }
        #endregion
    }
}
