using System;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for EmployeeAccess, the admin login (salted password hash) of an employee. The
    /// table exists on the service database only.
    /// </summary>
    public class EmployeeAccessDb
    {
        private readonly DbConnection mDbConnection;

        public EmployeeAccessDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfEmployeeAccess access)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO EmployeeAccess
                (EmployeeID, PwHash, PwSalt, NumFailedLogins, LastLogin, LastPwChange, ForcePwChange)
                VALUES
                (@employeeId, @pwHash, @pwSalt, @numFailedLogins, @lastLogin, @lastPwChange, @forcePwChange)", mDbConnection))
            {
                AddParameters(command, access);
                command.ExecuteNonQuery();
            }
        }

        public void Update(WcfEmployeeAccess access)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE EmployeeAccess SET
                PwHash = @pwHash,
                PwSalt = @pwSalt,
                NumFailedLogins = @numFailedLogins,
                LastLogin = @lastLogin,
                LastPwChange = @lastPwChange,
                ForcePwChange = @forcePwChange
                WHERE EmployeeID = @employeeId", mDbConnection))
            {
                AddParameters(command, access);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(int employeeId)
        {
            Execute("DELETE FROM EmployeeAccess WHERE EmployeeID = @employeeId", employeeId);
        }

        /// <summary>
        /// Null when the employee has no admin login.
        /// </summary>
        public WcfEmployeeAccess GetById(int employeeId)
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM EmployeeAccess WHERE EmployeeID = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                return Read(command);
            }
        }

        /// <summary>
        /// The login of the active employee with the user name, if the hash matches; else null.
        /// </summary>
        public WcfEmployeeAccess GetForAuthenticatedUser(string userName, string pwHash)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT ea.* FROM EmployeeAccess ea
                INNER JOIN Employees e ON e.ID = ea.EmployeeID
                WHERE e.UserName = @userName AND ea.PwHash = @pwHash AND e.Deactivated = 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@userName", SqlDbType.NVarChar, userName));
                command.Parameters.Add(DalFactory.GetDbParameter("@pwHash", SqlDbType.VarChar, pwHash));
                return Read(command);
            }
        }

        public void UpdateForFailedLogin(int employeeId)
        {
            Execute("UPDATE EmployeeAccess SET NumFailedLogins = NumFailedLogins + 1 WHERE EmployeeID = @employeeId", employeeId);
        }

        /// <summary>
        /// Clears the failed login count and stamps the login time in UTC.
        /// </summary>
        public void UpdateForSuccessfulLogin(int employeeId)
        {
            using (var command = DalFactory.GetDbCommand("UPDATE EmployeeAccess SET NumFailedLogins = 0, LastLogin = @lastLogin WHERE EmployeeID = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@lastLogin", SqlDbType.DateTime, DateTime.UtcNow));
                command.ExecuteNonQuery();
            }
        }

        private void Execute(string sql, int employeeId)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }

        private static void AddParameters(DbCommand command, WcfEmployeeAccess access)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, access.EmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@pwHash", SqlDbType.VarChar, access.PwHash));
            command.Parameters.Add(DalFactory.GetDbParameter("@pwSalt", SqlDbType.VarChar, access.PwSalt));
            command.Parameters.Add(DalFactory.GetDbParameter("@numFailedLogins", SqlDbType.Int, access.NumFailedLogins));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastLogin", SqlDbType.DateTime, access.LastLogin));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastPwChange", SqlDbType.DateTime, access.LastPwChange));
            command.Parameters.Add(DalFactory.GetDbParameter("@forcePwChange", SqlDbType.Bit, access.ForcePwChange));
        }

        private static WcfEmployeeAccess Read(DbCommand command)
        {
            using (var dr = command.ExecuteReader())
            {
                if (!dr.Read())
                {
                    return null;
                }
                return new WcfEmployeeAccess
                {
                    EmployeeId = Convert.ToInt32(dr["EmployeeID"]),
                    PwHash = Convert.ToString(dr["PwHash"]),
                    PwSalt = Convert.ToString(dr["PwSalt"]),
                    NumFailedLogins = Convert.ToInt32(dr["NumFailedLogins"]),
                    LastLogin = dr["LastLogin"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["LastLogin"]),
                    LastPwChange = dr["LastPwChange"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["LastPwChange"]),
                    ForcePwChange = Convert.ToBoolean(dr["ForcePwChange"])
                };
            }
        }
    }
}
