using System;
using System.Data;
using System.Data.Common;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ToolProcessHistory: every process a tool went through, kept after the
    /// ToolsInProcess row is gone. A process is active while its CompletionTime is NULL.
    /// </summary>
    public class ToolProcessHistoryDb
    {
        private readonly DbConnection mDbConnection;

        public ToolProcessHistoryDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Records the start of the process (its ToolsInProcess row) under the same id.
        /// </summary>
        public void Add(int processId)
        {
            Execute(mDbConnection,
                @"INSERT INTO ToolProcessHistory (ID, ToolID, PersonalToolID, StartTime, CompletionTime, OriginatorID)
                  SELECT ID, ToolID, PersonalToolID, StartTime, NULL, OriginatorID FROM ToolsInProcess WHERE ID = @id",
                V("@id", SqlDbType.Int, processId));
        }

        public void UpdateCompletionTimeByProcessIdForActiveProcesses(int processId, DateTime completionTime)
        {
            Execute(mDbConnection, "UPDATE ToolProcessHistory SET CompletionTime = @time WHERE ID = @id AND CompletionTime IS NULL",
                V("@time", SqlDbType.DateTime, completionTime), V("@id", SqlDbType.Int, processId));
        }

        public void UpdateCompletionTimeByToolIdForActiveProcesses(int toolId, DateTime completionTime)
        {
            Execute(mDbConnection, "UPDATE ToolProcessHistory SET CompletionTime = @time WHERE ToolID = @id AND CompletionTime IS NULL",
                V("@time", SqlDbType.DateTime, completionTime), V("@id", SqlDbType.Int, toolId));
        }

        /// <summary>
        /// The process the tool was in at the time (started by then and not completed before),
        /// the latest one when several match; null when none.
        /// </summary>
        public int? GetIdForToolEvent(int toolId, DateTime eventTime)
        {
            return GetIdForEvent("ToolID", toolId, eventTime);
        }

        /// <summary>
        /// As GetIdForToolEvent, for a personal tool.
        /// </summary>
        public int? GetIdForPersonalToolEvent(int personalToolId, DateTime eventTime)
        {
            return GetIdForEvent("PersonalToolID", personalToolId, eventTime);
        }

        private int? GetIdForEvent(string column, int id, DateTime eventTime)
        {
            object processId = Scalar(mDbConnection,
                DalFactory.SelectTop("ID FROM ToolProcessHistory WHERE " + column + @" = @id AND StartTime <= @time
                    AND (CompletionTime IS NULL OR CompletionTime >= @time) ORDER BY StartTime DESC", "1"),
                V("@id", SqlDbType.Int, id), V("@time", SqlDbType.DateTime, eventTime));
            return processId == null ? (int?)null : Convert.ToInt32(processId);
        }
    }
}
