using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// One column value for DbRowHelper: the column name, its SQL type and the value (null is
    /// written as a database null).
    /// </summary>
    internal struct DbValue
    {
        public DbValue(string column, SqlDbType type, object value)
        {
            Column = column;
            Type = type;
            Value = value;
        }

        public string Column { get; }
        public SqlDbType Type { get; }
        public object Value { get; }
    }

    /// <summary>
    /// Plain row writes shared by the table classes: every value goes in as a parameter, and
    /// column and table names are quoted with [] as written by the callers (never user input).
    /// </summary>
    internal static class DbRowHelper
    {
        public static DbValue V(string column, SqlDbType type, object value) => new DbValue(column, type, value);

        /// <summary>
        /// Inserts one row. With useDbIdentity the id column is left to the database and the new
        /// id is returned; otherwise the given id is written and returned.
        /// </summary>
        public static int Insert(DbConnection connection, string table, bool useDbIdentity, string idColumn, int id, params DbValue[] values)
        {
            var all = new List<DbValue>();
            if (!useDbIdentity)
                all.Add(new DbValue(idColumn, SqlDbType.Int, id));
            all.AddRange(values);
            string columns = string.Join(", ", all.Select(v => "[" + v.Column + "]"));
            string parameters = string.Join(", ", all.Select((v, i) => "@p" + i));
            string sql = "INSERT INTO [" + table + "] (" + columns + ")"
                + (useDbIdentity ? " " + DalFactory.OutputInsertedValue("[" + idColumn + "]") : string.Empty)
                + " VALUES (" + parameters + ");"
                + (useDbIdentity ? " " + DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty);
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddParameters(command, all);
                if (useDbIdentity)
                    return Convert.ToInt32(command.ExecuteScalar());
                command.ExecuteNonQuery();
                return id;
            }
        }

        /// <summary>
        /// Inserts one row of a table without an id column (link tables).
        /// </summary>
        public static void InsertRow(DbConnection connection, string table, params DbValue[] values)
        {
            string sql = "INSERT INTO [" + table + "] (" + string.Join(", ", values.Select(v => "[" + v.Column + "]")) + ") VALUES ("
                + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddParameters(command, values);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the row whose key column holds the key; returns the number of rows changed.
        /// </summary>
        public static int Update(DbConnection connection, string table, DbValue key, params DbValue[] values)
        {
            var all = values.ToList();
            all.Add(key);
            string sets = string.Join(", ", values.Select((v, i) => "[" + v.Column + "] = @p" + i));
            string sql = "UPDATE [" + table + "] SET " + sets + " WHERE [" + key.Column + "] = @p" + values.Length;
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddParameters(command, all);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the rows matching every given column value; returns the number deleted.
        /// </summary>
        public static int Delete(DbConnection connection, string table, params DbValue[] keys)
        {
            string sql = "DELETE FROM [" + table + "] WHERE " + string.Join(" AND ", keys.Select((v, i) => "[" + v.Column + "] = @p" + i));
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddParameters(command, keys);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a statement whose parameters are named in the SQL.
        /// </summary>
        public static int Execute(DbConnection connection, string sql, params DbValue[] namedParameters)
        {
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddNamedParameters(command, namedParameters);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first column of every row of a query whose parameters are named in the SQL.
        /// </summary>
        public static List<T> ReadColumn<T>(DbConnection connection, string sql, Func<object, T> convert, params DbValue[] namedParameters)
        {
            var result = new List<T>();
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddNamedParameters(command, namedParameters);
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(convert(reader.IsDBNull(0) ? null : reader.GetValue(0)));
                }
            }
            return result;
        }

        public static List<int> ReadInts(DbConnection connection, string sql, params DbValue[] namedParameters)
        {
            return ReadColumn(connection, sql, o => Convert.ToInt32(o), namedParameters);
        }

        /// <summary>
        /// Reads the rows of a query with the given reader function.
        /// </summary>
        public static List<T> ReadRows<T>(DbConnection connection, string sql, Func<DbDataReader, T> read, params DbValue[] namedParameters)
        {
            var result = new List<T>();
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddNamedParameters(command, namedParameters);
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(read(reader));
                }
            }
            return result;
        }

        public static object Scalar(DbConnection connection, string sql, params DbValue[] namedParameters)
        {
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                AddNamedParameters(command, namedParameters);
                object value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        public static int? NullableInt(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value == null || value == DBNull.Value ? (int?)null : Convert.ToInt32(value);
        }

        public static string String(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value == null || value == DBNull.Value ? null : Convert.ToString(value);
        }

        public static bool Bool(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }

        public static decimal? NullableDecimal(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value == null || value == DBNull.Value ? (decimal?)null : Convert.ToDecimal(value);
        }

        private static void AddParameters(DbCommand command, IEnumerable<DbValue> values)
        {
            int i = 0;
            foreach (DbValue value in values)
                command.Parameters.Add(DalFactory.GetDbParameter("@p" + i++, value.Type, value.Value));
        }

        private static void AddNamedParameters(DbCommand command, IEnumerable<DbValue> values)
        {
            foreach (DbValue value in values)
                command.Parameters.Add(DalFactory.GetDbParameter(value.Column.StartsWith("@") ? value.Column : "@" + value.Column, value.Type, value.Value));
        }
    }
}

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Link tables (two id columns): replacing the set linked to one id.
    /// </summary>
    internal static class LinkTableHelper
    {
        /// <summary>
        /// The ids in otherColumn linked to fixedId.
        /// </summary>
        public static List<int> GetLinked(DbConnection connection, string table, string fixedColumn, int fixedId, string otherColumn)
        {
            return DbRowHelper.ReadInts(connection, "SELECT [" + otherColumn + "] FROM [" + table + "] WHERE [" + fixedColumn + "] = @id",
                DbRowHelper.V("@id", SqlDbType.Int, fixedId));
        }

        /// <summary>
        /// Makes the ids linked to fixedId exactly newIds (duplicates ignored); returns the ids
        /// added and removed.
        /// </summary>
        public static (List<int> added, List<int> removed) ReplaceLinks(DbConnection connection, string table, string fixedColumn, int fixedId,
            string otherColumn, IEnumerable<int> newIds)
        {
            List<int> current = GetLinked(connection, table, fixedColumn, fixedId, otherColumn);
            List<int> wanted = (newIds ?? Enumerable.Empty<int>()).Distinct().ToList();
            List<int> added = wanted.Except(current).ToList();
            List<int> removed = current.Except(wanted).Distinct().ToList();
            foreach (int id in removed)
            {
                DbRowHelper.Delete(connection, table, DbRowHelper.V(fixedColumn, SqlDbType.Int, fixedId), DbRowHelper.V(otherColumn, SqlDbType.Int, id));
            }
            foreach (int id in added)
            {
                DbRowHelper.InsertRow(connection, table, DbRowHelper.V(fixedColumn, SqlDbType.Int, fixedId), DbRowHelper.V(otherColumn, SqlDbType.Int, id));
            }
            return (added, removed);
        }

        /// <summary>
        /// Writes relations (Id1 into column1, Id2 into column2) in one bulk insert.
        /// </summary>
        public static void BulkAdd(DbConnection connection, string table, string column1, string column2, IEnumerable<ToolControlSystem.Wcf.WcfIdRelation> relations)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add(column1, typeof(int));
                dataTable.Columns.Add(column2, typeof(int));
                foreach (var relation in relations)
                    dataTable.Rows.Add(relation.Id1, relation.Id2);
                DalFactory.BulkInsert(connection, table, dataTable);
            }
        }
    }
}
