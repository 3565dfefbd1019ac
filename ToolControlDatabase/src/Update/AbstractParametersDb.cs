using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Access to the Parameters table, one row per parameter name with typed value columns.
    /// </summary>
    public abstract class AbstractParametersDb
    {
        protected readonly DbConnection mDbConnection;

        protected AbstractParametersDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Null when there is no row of that name.
        /// </summary>
        public WcfParameter GetByName(string name)
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM Parameters WHERE Name = @name", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.VarChar, name));
                using (var dr = command.ExecuteReader())
                {
                    return dr.Read() ? ExtractFromDataReader(dr) : null;
                }
            }
        }

        public List<WcfParameter> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM Parameters", mDbConnection))
            {
                var parameters = new List<WcfParameter>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        parameters.Add(ExtractFromDataReader(dr));
                    }
                }
                return parameters;
            }
        }

        /// <summary>
        /// False when the row could not be written, for example because the name exists.
        /// </summary>
        public bool Add(WcfParameter parameter)
        {
            return Write(@"INSERT INTO Parameters (Name, ValueText, ValueDateTime, ValueLong, ValueDouble, ValueBoolean)
                VALUES (@name, @valueText, @valueDateTime, @valueLong, @valueDouble, @valueBoolean)", parameter);
        }

        /// <summary>
        /// False when there is no row of that name or it could not be written.
        /// </summary>
        public bool Update(WcfParameter parameter)
        {
            return Write(@"UPDATE Parameters SET ValueText = @valueText, ValueDateTime = @valueDateTime, ValueLong = @valueLong,
                ValueDouble = @valueDouble, ValueBoolean = @valueBoolean WHERE Name = @name", parameter);
        }

        private bool Write(string sql, WcfParameter parameter)
        {
            try
            {
                using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.VarChar, parameter.Name));
                    command.Parameters.Add(DalFactory.GetDbParameter("@valueText", SqlDbType.NVarChar, parameter.ValueText));
                    command.Parameters.Add(DalFactory.GetDbParameter("@valueDateTime", SqlDbType.DateTime, parameter.ValueDateTime));
                    command.Parameters.Add(DalFactory.GetDbParameter("@valueLong", SqlDbType.Int, parameter.ValueLong));
                    command.Parameters.Add(DalFactory.GetDbParameter("@valueDouble", SqlDbType.Float, parameter.ValueDouble));
                    command.Parameters.Add(DalFactory.GetDbParameter("@valueBoolean", SqlDbType.Bit, parameter.ValueBoolean));
                    return command.ExecuteNonQuery() == 1;
                }
            }
            catch (DbException e)
            {
                Log.Write(e);
                return false;
            }
        }

        private static WcfParameter ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfParameter(Convert.ToString(dr["Name"]),
                dr["ValueText"] == DBNull.Value ? null : Convert.ToString(dr["ValueText"]),
                dr["ValueDateTime"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["ValueDateTime"]),
                dr["ValueLong"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["ValueLong"]),
                dr["ValueDouble"] == DBNull.Value ? (double?)null : Convert.ToDouble(dr["ValueDouble"]),
                dr["ValueBoolean"] == DBNull.Value ? (bool?)null : Convert.ToBoolean(dr["ValueBoolean"]));
        }
    }
}
