using System;
using System.Data.SqlClient;
using Common;
using Microsoft.Data.Sqlite;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDatabase
{
    /// <summary>
    /// Turns a database engine's exception into a ToolControlException carrying the condition and
    /// where it happened, so callers handle one exception type.
    /// </summary>
    public static class SqlErrorCatcher
    {
        private const int SQLITE_CORRUPT = 11;
        private const int SQLITE_NOTADB = 26;

        public static void SqlToToolControlWrapper(Action action, ConditionLocations location)
        {
            try
            {
                action();
            }
            catch (SqlException e)
            {
                Log.Write(e);
                throw new ToolControlException(new ConditionInfo(GetConditionCode(e), location, e.Message), e);
            }
            catch (SqliteException e)
            {
                Log.Write(e);
                ConditionCodes code = e.SqliteErrorCode == SQLITE_CORRUPT || e.SqliteErrorCode == SQLITE_NOTADB
                    ? ConditionCodes.DatabaseCorrupted
                    : ConditionCodes.DatabaseFailure;
                throw new ToolControlException(new ConditionInfo(code, location, e.Message), e);
            }
        }

        private static ConditionCodes GetConditionCode(SqlException e)
        {
            switch (e.Number)
            {
                case -2: return ConditionCodes.DatabaseTimeout;
                case -1:
                case 2:
                case 53: return ConditionCodes.DatabaseFailureServerConnect;
                case 4060: return ConditionCodes.DatabaseFailureDbConnect;
                case 18456: return ConditionCodes.DatabaseFailureLogin;
                case 229:
                case 230: return ConditionCodes.DatabasePermissionsFailure;
                case 1205: return ConditionCodes.DatabaseDeadlock;
                default: return ConditionCodes.DatabaseFailure;
            }
        }
    }
}
