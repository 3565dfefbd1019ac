using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Data.Sqlite;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase
{
    /// <summary>
    /// Hands out connections, commands and parameters for the selected SQL engine, and the SQL text
    /// that differs between SQL Server (the service) and SQLite (the devices and the admin client).
    /// SQLEngine must be set before the first connection is made.
    /// </summary>
    public static class DalFactory
    {
        #region Engine

        public enum SQLEngineType
        {
            SQLServer,
            SQLite
        }

        public static SQLEngineType SQLEngine { get; set; } = SQLEngineType.SQLServer;

        /// <summary>
        /// Keeps a shared in-memory SQLite database alive: it is dropped when its last connection
        /// closes, and the callers open and close a connection per job.
        /// </summary>
        private static SqliteConnection mInMemoryKeepAlive;

        private static bool mSqliteInitialized;

        #endregion Engine

        #region Connection Strings

        /// <summary>
        /// On SQL Server, a null user gives Windows authentication. On SQLite the server, user and
        /// password are ignored and the database is the named file of the database directory.
        /// </summary>
        public static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string server, string database, string user, string password)
        {
            if (SQLEngine == SQLEngineType.SQLite)
            {
                return CreateSqliteFileDatabaseConnectionString(database);
            }

            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                MultipleActiveResultSets = true
            };
            if (user == null)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }
            return builder;
        }

        /// <summary>
        /// The database file of the given name in the program data folder.
        /// </summary>
        public static DbConnectionStringBuilder CreateSqliteFileDatabaseConnectionString(string databaseName)
        {
            string path = new FileTypesLocator(new WcfFileTransferRequest
            {
                Type = FileTypes.DatabaseFile,
                FileName = databaseName
            }).FullPath;

            return new SqliteConnectionStringBuilder { DataSource = path };
        }

        /// <summary>
        /// One shared in-memory database per process; it lives until the process ends.
        /// </summary>
        public static DbConnectionStringBuilder CreateSqliteInMemoryDatabaseConnectionString()
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = "ToolControlInMemory",
                Mode = SqliteOpenMode.Memory,
                Cache = SqliteCacheMode.Shared
            };

            if (mInMemoryKeepAlive == null)
            {
                InitializeSqlite();
                mInMemoryKeepAlive = new SqliteConnection(builder.ConnectionString);
                mInMemoryKeepAlive.Open();
            }
            return builder;
        }

        #endregion Connection Strings

        #region Connections, Commands and Parameters

        /// <summary>
        /// The connection is returned closed; the caller opens and disposes it.
        /// </summary>
        public static DbConnection GetDbConnection(DbConnectionStringBuilder connectionString)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return new SqlConnection(connectionString.ConnectionString);
                case SQLEngineType.SQLite:
                    InitializeSqlite();
                    return new SqliteEnlistingConnection(connectionString.ConnectionString);
                default:
                    throw new NotImplementedException();
            }
        }

        public static DbCommand GetDbCommand(string commandText, DbConnection dbConnection)
        {
            DbCommand command = dbConnection.CreateCommand();
            command.CommandText = SQLEngine == SQLEngineType.SQLite ? SqliteParameterNames(commandText) : commandText;
            return command;
        }

        /// <summary>
        /// SQL Server matches parameter names in any case, SQLite only in the same case, and the
        /// statements name some parameters in another case than they bind them: on SQLite, the
        /// names in the statement and in GetDbParameter are both lower-cased.
        /// </summary>
        private static string SqliteParameterNames(string sql)
        {
            return sql == null ? null : System.Text.RegularExpressions.Regex.Replace(sql, @"@[A-Za-z_]\w*", m => m.Value.ToLowerInvariant());
        }

        /// <summary>
        /// A null value is sent as DBNull.
        /// </summary>
        public static DbParameter GetDbParameter(string name, SqlDbType type, object value)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return new SqlParameter(name, type) { Value = value ?? DBNull.Value };
                case SQLEngineType.SQLite:
                    return new SqliteParameter(SqliteParameterNames(name), GetSqliteType(type)) { Value = value ?? DBNull.Value };
                default:
                    throw new NotImplementedException();
            }
        }

        private static SqliteType GetSqliteType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt:
                case SqlDbType.Int:
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt:
                case SqlDbType.Bit:
                    return SqliteType.Integer;
                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Real:
                case SqlDbType.Money:
                    return SqliteType.Real;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                    return SqliteType.Blob;
                default:
                    return SqliteType.Text;
            }
        }

        /// <summary>
        /// The first result must be a number; no row counts as zero.
        /// </summary>
        public static bool CheckIfCommandReturnsNonZero(DbCommand command)
        {
            object result = command.ExecuteScalar();
            return result != null && result != DBNull.Value && Convert.ToInt32(result) != 0;
        }

        /// <summary>
        /// Writes every row of the table into tableName, matching columns by name. On SQLite the
        /// rows are inserted one by one with parameters.
        /// </summary>
        public static void BulkInsert(DbConnection dbConnection, string tableName, DataTable table)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    using (var bulkCopy = new SqlBulkCopy((SqlConnection)dbConnection))
                    {
                        bulkCopy.DestinationTableName = tableName;
                        foreach (DataColumn column in table.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }
                        bulkCopy.WriteToServer(table);
                    }
                    break;
                case SQLEngineType.SQLite:
                    List<DataColumn> columns = table.Columns.Cast<DataColumn>().ToList();
                    string insert = "INSERT INTO " + tableName + " (" + string.Join(", ", columns.Select(c => c.ColumnName)) +
                        ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                    using (DbCommand command = GetDbCommand(insert, dbConnection))
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            command.Parameters.Clear();
                            for (int i = 0; i < columns.Count; i++)
                            {
                                object value = row[i];
                                command.Parameters.Add(new SqliteParameter("@p" + i, value is Enum ? Convert.ToInt32(value) : value));
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private static void InitializeSqlite()
        {
            if (!mSqliteInitialized)
            {
                SQLitePCL.Batteries_V2.Init();
                mSqliteInitialized = true;
            }
        }

        #endregion Connections, Commands and Parameters

        #region SQL Dialect

        /// <summary>
        /// Schema prefix for table names in CREATE statements.
        /// </summary>
        public static string SCHEMA => SQLEngine == SQLEngineType.SQLServer ? "dbo." : string.Empty;

        /// <summary>
        /// Column type of an auto-numbered ID. On SQL Server the key is declared apart by
        /// IDENTITY_PK_CONSTRAINT; on SQLite the column is itself the key.
        /// </summary>
        public static string IDENTITY => SQLEngine == SQLEngineType.SQLServer ? "int IDENTITY(1,1) NOT NULL" : "INTEGER PRIMARY KEY AUTOINCREMENT";

        /// <summary>
        /// Primary key constraint for an IDENTITY column, with its leading comma; empty on SQLite.
        /// </summary>
        public static string IDENTITY_PK_CONSTRAINT(string tableName, string columnName)
        {
            return SQLEngine == SQLEngineType.SQLServer ? ",\n CONSTRAINT PK_" + tableName + " PRIMARY KEY (" + columnName + ")" : string.Empty;
        }

        public static string NOTEMPTY => " <> ''";

        public static string NVARCHAR_CI(int length) { return "nvarchar(" + length + ")" + CaseInsensitive; }
        public static string NVARCHAR_CS(int length) { return "nvarchar(" + length + ")" + CaseSensitive; }
        public static string VARCHAR_CS(int length) { return "varchar(" + length + ")" + CaseSensitive; }
        public static string CHAR_CI(int length) { return "char(" + length + ")" + CaseInsensitive; }
        public static string CHAR_CS(int length) { return "char(" + length + ")" + CaseSensitive; }
        public static string NVARCHAR_MAX() { return SQLEngine == SQLEngineType.SQLServer ? "nvarchar(max)" : "ntext"; }

        private static string CaseInsensitive => SQLEngine == SQLEngineType.SQLServer ? " COLLATE SQL_Latin1_General_CP1_CI_AS" : " COLLATE NOCASE";
        private static string CaseSensitive => SQLEngine == SQLEngineType.SQLServer ? " COLLATE SQL_Latin1_General_CP1_CS_AS" : " COLLATE BINARY";

        /// <summary>
        /// The text on SQL Server, nothing elsewhere.
        /// </summary>
        public static string IfSqlServer(string sql)
        {
            return SQLEngine == SQLEngineType.SQLServer ? sql : string.Empty;
        }

        /// <summary>
        /// Followed directly by the table name.
        /// </summary>
        public static string CREATE_TEMP_TABLE => SQLEngine == SQLEngineType.SQLServer ? "CREATE TABLE #" : "CREATE TEMP TABLE ";

        public static string TEMP_TABLE_PREFIX => SQLEngine == SQLEngineType.SQLServer ? "#" : "temp.";

        public static bool SupportsMerge => SQLEngine == SQLEngineType.SQLServer;

        /// <summary>
        /// selectRest is everything after SELECT, including FROM and ORDER BY.
        /// </summary>
        public static string SelectTop(string selectRest, string count)
        {
            return SQLEngine == SQLEngineType.SQLServer
                ? "SELECT TOP " + count + " " + selectRest
                : "SELECT " + selectRest + " LIMIT " + count;
        }

        /// <summary>
        /// Goes between the column list and VALUES of an INSERT; together with
        /// SELECT_LAST_INSERTED_ROW after the INSERT, ExecuteScalar returns the new ID.
        /// </summary>
        public static string OutputInsertedValue(string columnName)
        {
            return SQLEngine == SQLEngineType.SQLServer ? "OUTPUT INSERTED." + columnName : string.Empty;
        }

        public static string SELECT_LAST_INSERTED_ROW => SQLEngine == SQLEngineType.SQLServer ? string.Empty : "SELECT last_insert_rowid();";

        /// <summary>
        /// Runs a batch of several reads in one transaction on SQL Server so they see the same
        /// data. On SQLite the batch runs as given.
        /// </summary>
        public static string WrapQueryInTransaction(string query, bool serializable)
        {
            if (SQLEngine != SQLEngineType.SQLServer)
            {
                return query;
            }
            return (serializable ? "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;\n" : string.Empty) +
                "BEGIN TRANSACTION;\n" + query + ";\nCOMMIT TRANSACTION;";
        }

        #endregion SQL Dialect
    }
}
