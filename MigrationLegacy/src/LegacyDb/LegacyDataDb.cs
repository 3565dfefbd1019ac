/*
 * Builds one LegacyData snapshot from the legacy database. It runs each table reader in turn on a
 * single shared connection and then fetches the serial number from the Parameters table. Importer
 * opens the connection, calls Read and keeps the result. Each reader closes its data reader before
 * the next query starts, which the shared connection requires. An exception from any table
 * abandons the whole snapshot, and Importer then never assigns it.
 */
using System;
using System.Data.SqlClient;
using MigrationLegacy.LegacyClasses;

namespace MigrationLegacy.LegacyDb
{
    /// <summary>
    /// This class is responsible to assemble the db data into a LegacyData object
    /// </summary>
    public class LegacyDataDb
    {
        private readonly SqlConnection mDbConnection;

        #region constructors
        public LegacyDataDb(SqlConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region public methods
        public LegacyData Read()
        {
            LegacyData data = new LegacyData();

            data.ColorList = new ColorDb(mDbConnection).GetListOfAll();
            data.DrawerTrainedDataList = new DrawerTrainedDataDb(mDbConnection).GetListOfAll();
            data.PalletList = new PalletDb(mDbConnection).GetListOfAll();
            data.PocketList = new PocketDb(mDbConnection).GetListOfAll();
            data.RegionList = new ToolRegionDb(mDbConnection).GetListOfAll();
            data.ToolList = new ToolDb(mDbConnection).GetListOfAll();
            data.MaintenanceList = new CombinedMaintenanceDb(mDbConnection).GetListOfAll();
            data.SerialNumber = ReadSerialNumber();

            return data;
        }
        #endregion

        #region private methods
        private string ReadSerialNumber()
        {
            using (SqlCommand cmd = new SqlCommand(@"SELECT ValueText FROM Parameters WHERE Name = 'SerialNumber'", mDbConnection))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // Only the first matching row is used. With no row the serial number is null,
                    // and a NULL ValueText comes back from Convert.ToString as an empty string
                    // rather than null.
                    if (dr.Read())
                    {
                        return Convert.ToString(dr[0]);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        #endregion
    }
}
