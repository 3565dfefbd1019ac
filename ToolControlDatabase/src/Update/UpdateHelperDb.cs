/*
 * Runs paged SELECT queries by wrapping a caller-supplied select clause and filter in common table
 * expressions. Offset and limit are attached as integer parameters, along with any caller
 * parameters, and the query runs on the connection given to the constructor. One method pages over
 * raw rows and parses each row with a per-row callback. The other pages over distinct ID values
 * and hands the whole reader to a delegate that both parses the rows and reports the total. Both
 * methods expect the selected rows to expose an ID column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using ToolControlSystem;

namespace ToolControlDatabase.Update
{
    public class UpdateHelperDb
    {
        /// <summary>
        /// Parses every row of the reader in one call and reports the total through count, so rows
        /// that share an ID can be merged into one result.
        /// </summary>
        public delegate List<T> ParseDataDelegate<T>(DbDataReader dr, out int count);

        private DbConnection mDbConnection;

        public UpdateHelperDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// count is read from the TotalRows column, which repeats on every row; with offset 20 and
        /// limit 10 over 35 matching rows, this returns rows 21 to 30 and count 35.
        /// </summary>
        public List<T> GetWithPaging<T>(int offset, int limit, string selectClause, string filterString,
            List<DbParameter> parameters, Func<DbDataReader, T> ParseData, out int count)
        {
            // Stays 0 when the page is empty, including when offset is past the last row, because
            // no row supplies TotalRows.
            count = 0;
            var query = new StringBuilder($@"
                WITH Data_CTE  
                AS 
                ( 
                    {selectClause}
                    {filterString}
                ), 
                Count_CTE 
                AS 
                ( 
                    SELECT COUNT(*) AS TotalRows FROM Data_CTE 
                ) 
                SELECT * 
                FROM Data_CTE 
                CROSS JOIN Count_CTE
                ORDER BY ID 
                OFFSET @offset ROWS 
                FETCH NEXT @limit ROWS ONLY");

            using (var command = DalFactory.GetDbCommand(query.ToString(), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@offset", SqlDbType.Int, offset));
                command.Parameters.Add(DalFactory.GetDbParameter("@limit", SqlDbType.Int, limit));
                if (parameters != null)
                    command.Parameters.AddRange(parameters.ToArray());
                var records = new List<T>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        count = Convert.ToInt32(reader["TotalRows"]);
                        records.Add(ParseData.Invoke(reader));
                    }
                }

                return records;
            }
        }

        /// <summary>
        /// Pages over IDs rather than rows: with limit 10, ten IDs are chosen and all of their rows
        /// are returned, so more than ten rows can come back, and TotalRows counts distinct IDs.
        /// </summary>
        public List<T> GetWithPagingGrouped<T>(int offset, int limit, string selectClause, string filterString,
            List<DbParameter> parameters, ParseDataDelegate<T> ParseData, out int count)
        {
            var query = new StringBuilder($@"
       WITH Data_CTE AS
       (
            {selectClause}
            {filterString}
       ),
       Grouped_CTE AS 
       ( 
            SELECT ID FROM Data_CTE
            GROUP BY ID 
       ), 
       Count_CTE AS 
       ( 
            SELECT COUNT(*) AS TotalRows FROM Grouped_CTE 
       ) 
       SELECT * 
       FROM Data_CTE 
       CROSS JOIN Count_CTE
       WHERE ID IN 
       (
       SELECT ID FROM Grouped_CTE
       ORDER BY ID 
       OFFSET @offset ROWS 
       FETCH NEXT @limit ROWS ONLY)");

            using (var command = DalFactory.GetDbCommand(query.ToString(), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@offset", SqlDbType.Int, offset));
                command.Parameters.Add(DalFactory.GetDbParameter("@limit", SqlDbType.Int, limit));
                if (parameters != null)
                    command.Parameters.AddRange(parameters.ToArray());

                using (var reader = command.ExecuteReader())
                {
                    // The reader is disposed as soon as the delegate returns, so the delegate must
                    // finish reading before then.
                    return ParseData(reader, out count);
                }
            }
        }
    }
}
