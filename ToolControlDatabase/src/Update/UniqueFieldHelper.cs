using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Frees a unique value for one row on databases that take rows from the service: the service
    /// may have given the value to another row since the last sync.
    /// </summary>
    internal static class UniqueFieldHelper
    {
        /// <summary>
        /// Sets the column to NULL on every other row holding the value.
        /// </summary>
        public static void ClearOthers(DbConnection dbConnection, string table, string column, string value, int id, string idColumn = "ID")
        {
            if (value == null)
            {
                return;
            }
            using (var command = DalFactory.GetDbCommand("UPDATE " + table + " SET " + column + " = NULL WHERE " + column + " = @value AND " + idColumn + " <> @id", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@value", SqlDbType.NVarChar, value));
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For a column that may not be NULL: every other row holding the value gets "~" and its
        /// own ID instead, until the service sends its real value.
        /// </summary>
        public static void RenameOthers(DbConnection dbConnection, string table, string column, string value, int id, string extraFilter = null)
        {
            if (value == null)
            {
                return;
            }
            var otherIds = new List<int>();
            using (var command = DalFactory.GetDbCommand("SELECT ID FROM " + table + " WHERE " + column + " = @value AND ID <> @id" +
                (extraFilter == null ? string.Empty : " AND " + extraFilter), dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@value", SqlDbType.NVarChar, value));
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        otherIds.Add(Convert.ToInt32(dr[0]));
                    }
                }
            }
            foreach (int otherId in otherIds)
            {
                using (var command = DalFactory.GetDbCommand("UPDATE " + table + " SET " + column + " = @placeholder WHERE ID = @id", dbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@placeholder", SqlDbType.NVarChar, "~" + otherId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, otherId));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
