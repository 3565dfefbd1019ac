using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for EmployeeTokens, one API token per employee, with its times as ticks. The
    /// table exists on the service database only.
    /// </summary>
    public class EmployeeTokensDb
    {
        private readonly DbConnection mDbConnection;

        public EmployeeTokensDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfEmployeeToken token)
        {
            Execute("INSERT INTO EmployeeTokens (EmployeeID, IssuedAt, NotBefore, Expires) VALUES (@employeeId, @issuedAt, @notBefore, @expires)", token);
        }

        public void Update(WcfEmployeeToken token)
        {
            Execute("UPDATE EmployeeTokens SET IssuedAt = @issuedAt, NotBefore = @notBefore, Expires = @expires WHERE EmployeeID = @employeeId", token);
        }

        public void Delete(int employeeId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM EmployeeTokens WHERE EmployeeID = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }

        public WcfEmployeeToken GetByEmployeeId(int employeeId)
        {
            var tokens = Get("SELECT * FROM EmployeeTokens WHERE EmployeeID = @employeeId", employeeId);
            return tokens.Count == 0 ? null : tokens[0];
        }

        public List<WcfEmployeeToken> GetListOfAll()
        {
            return Get("SELECT * FROM EmployeeTokens", null);
        }

        private void Execute(string sql, WcfEmployeeToken token)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, token.EmployeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@issuedAt", SqlDbType.BigInt, token.IssuedAt));
                command.Parameters.Add(DalFactory.GetDbParameter("@notBefore", SqlDbType.BigInt, token.NotBefore));
                command.Parameters.Add(DalFactory.GetDbParameter("@expires", SqlDbType.BigInt, token.Expires));
                command.ExecuteNonQuery();
            }
        }

        private List<WcfEmployeeToken> Get(string query, int? employeeId)
        {
            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                if (employeeId.HasValue)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId.Value));
                }
                var tokens = new List<WcfEmployeeToken>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        tokens.Add(new WcfEmployeeToken(Convert.ToInt32(dr["EmployeeID"]), Convert.ToInt64(dr["IssuedAt"]),
                            Convert.ToInt64(dr["NotBefore"]), Convert.ToInt64(dr["Expires"])));
                    }
                }
                return tokens;
            }
        }
    }
}
