/*
 * Carries the shared context every change logger reads: the acting employee id and log time, plus
 * either an open DbConnection or a connection-string builder for the database lookups some loggers
 * make. The fields are public and can be set after construction.
 */
using System;
using System.Data.Common;

namespace ToolControlDatabase.ChangeLogging
{
    public class LogInfo
    {
        public DbConnectionStringBuilder DbConnectionString { get; }
        public DbConnection DbConnection;
        public int EmployeeId;
        public DateTime LogTime;

        /// <summary>
        /// This constructor sets only the connection string. EmployeeId stays 0 and LogTime stays
        /// default(DateTime) unless they are assigned later, and DbConnection stays null.
        /// </summary>
        public LogInfo(DbConnectionStringBuilder dbConnectionString)
        {
            DbConnection = null;
            DbConnectionString = dbConnectionString;
        }

        public LogInfo(DbConnection dbConnection, int responsibleEmployeeId, DateTime time)
        {
            DbConnection = dbConnection;
            DbConnectionString = null;
            EmployeeId = responsibleEmployeeId;
            LogTime = time;
        }

        public LogInfo(DbConnectionStringBuilder dbConnectionString, int responsibleEmployeeId, DateTime time)
        {
            DbConnection = null;
            DbConnectionString = dbConnectionString;
            EmployeeId = responsibleEmployeeId;
            LogTime = time;
        }
    }
}
