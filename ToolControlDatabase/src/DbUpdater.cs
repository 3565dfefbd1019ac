using System.Data.Common;
using System.Text;
using Common;
using ToolControlDatabase.TableFillers;
using ToolControlDatabase.Update;

namespace ToolControlDatabase
{
    /// <summary>
    /// Brings a database to the shape this version needs, before anything reads it. A database
    /// without tables (just created) gets every table and the default rows; an existing one gets
    /// the tables it lacks, the permission columns added since (Profiles), the built-in status
    /// types, and its parameters validated (missing ones get their defaults).
    /// </summary>
    public class DbUpdater
    {
        private readonly DbConnectionStringBuilder mDbConnectionString;
        private readonly bool mIsServiceDb;

        /// <param name="dbConnectionString">The database to update.</param>
        /// <param name="isServiceDb">The service's database (else a device's).</param>
        public DbUpdater(DbConnectionStringBuilder dbConnectionString, bool isServiceDb)
        {
            mDbConnectionString = dbConnectionString;
            mIsServiceDb = isServiceDb;
        }

        public TableCreation.DatabaseTargets Target => mIsServiceDb ? TableCreation.DatabaseTargets.Service : TableCreation.DatabaseTargets.Device;

        public void DbUpdate()
        {
            using (DbConnection connection = DalFactory.GetDbConnection(mDbConnectionString))
            {
                connection.Open();
                var tableCreation = new TableCreation(connection, Target);
                var logs = new StringBuilder();

                if (!DbModificationHelper.DbTableExists("Locations", connection))
                {
                    Log.Write("Database has no tables: creating them");
                    tableCreation.CreateDatabaseTablesFromScratch();
                    tableCreation.DefaultTableInitialization();
                }
                else
                {
                    Log.Write("Updating database");
                    tableCreation.CreateMissingTables();
                    ProfilesTableFiller.FillProfilesTableWithMissingTasks(connection, mIsServiceDb, logs);
                    StatusTypesTableFiller.CreateDefaultStatusTypes(connection, mIsServiceDb, logs);
                }

                if (mIsServiceDb)
                {
                    new ServiceParametersDb(connection).ValidateServiceParameters();
                }
                else
                {
                    new DeviceParametersDb(connection).ValidateDeviceParameters();
                }

                if (logs.Length > 0)
                {
                    Log.Write("Database update: " + logs);
                }
                Log.Write("Database update FINISHED");
            }
        }
    }
}
