using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace ToolControlDatabase
{
    public static class DbModificationHelper
    {
        public static bool DbTableExists(string tableName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return false;
            }

            switch (DalFactory.SQLEngine)
            {
                // The IF EXISTS form always yields a single 0 or 1, so the cast to int holds.
                // TABLE_NAME is matched across all schemas.
                case DalFactory.SQLEngineType.SQLServer:
                    using (var cmd = DalFactory.GetDbCommand(
                        @"IF EXISTS
                        (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name) SELECT 1 ELSE SELECT 0", dbConnection))
                    {
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, tableName));

                        return (int)cmd.ExecuteScalar() == 1;
                    }
                case DalFactory.SQLEngineType.SQLite:
                    using (var cmd = DalFactory.GetDbCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=@name", dbConnection))
                    {
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, tableName));

                        // SQLite returns the name or no row at all, and ExecuteScalar gives null
                        // when there is no row.
                        return cmd.ExecuteScalar() != null;
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        public static bool DbColumnExists(string tableName, string columnName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
            {
                return false;
            }

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    using (var cmd = DalFactory.GetDbCommand(
                        @"IF EXISTS
                        (select column_name from INFORMATION_SCHEMA.columns WHERE table_name = @tableName and column_name = @columnName)
                        SELECT 1 ELSE SELECT 0", dbConnection))
                    {
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@columnName", SqlDbType.NVarChar, columnName));

                        return (int)cmd.ExecuteScalar() == 1;
                    }
                case DalFactory.SQLEngineType.SQLite:
                    using (var cmd = DalFactory.GetDbCommand("PRAGMA table_info(\"" + tableName.Replace("\"", "\"\"") + "\");", dbConnection))
                    {
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Each reader row describes one column, and the name must equal
                                // columnName exactly, including case.
                                if (Convert.ToString(dr["name"]) == columnName)
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Both arguments are pasted into the SQL text. indexDetails is whatever follows ON, so
        /// "Tool (Name)" with IX_Tool gives CREATE INDEX IF NOT EXISTS IX_Tool ON Tool (Name);.
        /// </summary>
        public static void CreateIndexIfNotExists(string indexName, string indexDetails, DbConnection dbConnection)
        {
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    // Existence is tested by index name alone over sys.indexes, whatever table the
                    // index belongs to.
                    ExecuteSqlString(
@"IF NOT EXISTS (SELECT name FROM sys.indexes WHERE name = N'" + indexName + @"')
                    CREATE NONCLUSTERED INDEX " + indexName + " ON " + indexDetails, dbConnection);

                    break;
                case DalFactory.SQLEngineType.SQLite:
                    ExecuteSqlString("CREATE INDEX IF NOT EXISTS " + indexName + " ON " + indexDetails + ";", dbConnection);

                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Runs the text as given and discards the affected-row count.
        /// </summary>
        public static void ExecuteSqlString(string commandText, DbConnection dbConnection)
        {
            using (var cmd = DalFactory.GetDbCommand(commandText, dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }


        public static bool DbConstraintExists(string tableName, string constraintName, DbConnection dbConnection)
        {
            // retrieves true/false whether the constraint (identified by uniqueName, i.e. the name of the constraint in the database, not the
            // name of the background .NET object) exists in the database.
            // used for migration purposes

            if (string.IsNullOrWhiteSpace(constraintName))
            {
                // Only a blank constraintName short-circuits here, and tableName is used only by
                // the SQLite branch.
                return false;
            }

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    using (var cmd = DalFactory.GetDbCommand(
                        @"IF EXISTS
                        (select * from INFORMATION_SCHEMA.table_constraints WHERE constraint_name = @constraintName)
                        SELECT 1 ELSE SELECT 0", dbConnection))
                    {
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@constraintName", SqlDbType.NVarChar, constraintName));

                        return DalFactory.CheckIfCommandReturnsNonZero(cmd);
                    }
                case DalFactory.SQLEngineType.SQLite:
                    // The table's stored CREATE statement is searched for the name with a space on
                    // each side. For example, FK_A is found in "CONSTRAINT FK_A FOREIGN KEY".
                    using (var cmd = DalFactory.GetDbCommand("select 1 from sqlite_master where type = 'table' and name = @tableName" +
                        " and sql LIKE '% ' || @constraintName || ' %'", dbConnection))
                    {
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                        cmd.Parameters.Add(DalFactory.GetDbParameter("@constraintName", SqlDbType.NVarChar, constraintName));

                        return cmd.ExecuteScalar() != null;
                    }
                default:
                    throw new NotImplementedException();
            }
        }

    }
}
