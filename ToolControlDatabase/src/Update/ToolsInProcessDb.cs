using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ToolsInProcess; ids are given by the database.
    /// </summary>
    public class ToolsInProcessDb
    {
        private readonly DbConnection mDbConnection;

        public ToolsInProcessDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolInProcess process)
        {
            process.Id = Insert(mDbConnection, "ToolsInProcess", true, "ID", process.Id, Values(process));
        }

        public void Update(WcfToolInProcess process)
        {
            DbRowHelper.Update(mDbConnection, "ToolsInProcess", V("ID", SqlDbType.Int, process.Id), Values(process));
        }

        /// <summary>
        /// Deletes the process by id, or, when the id is not set, the process of its tool or
        /// personal tool.
        /// </summary>
        public void Delete(WcfToolInProcess process)
        {
            if (process.Id > 0)
                DbRowHelper.Delete(mDbConnection, "ToolsInProcess", V("ID", SqlDbType.Int, process.Id));
            else if (process.ToolID.HasValue)
                DeleteByToolId(process.ToolID.Value);
            else if (process.PersonalToolID.HasValue)
                DbRowHelper.Delete(mDbConnection, "ToolsInProcess", V("PersonalToolID", SqlDbType.Int, process.PersonalToolID.Value));
        }

        public void DeleteByToolId(int toolId)
        {
            DbRowHelper.Delete(mDbConnection, "ToolsInProcess", V("ToolID", SqlDbType.Int, toolId));
        }

        private static DbValue[] Values(WcfToolInProcess process)
        {
            return new[]
            {
                V("ToolID", SqlDbType.Int, process.ToolID),
                V("PersonalToolID", SqlDbType.Int, process.PersonalToolID),
                V("TrackingID", SqlDbType.Int, process.TrackingID),
                V("StartTime", SqlDbType.DateTime, process.StartTime),
                V("OriginatorID", SqlDbType.Int, process.OriginatorID),
                V("LocationID", SqlDbType.Int, process.LocationId),
                V("RespEmpID", SqlDbType.Int, process.RespEmpId),
                V("Compartment", SqlDbType.Int, process.Compartment),
                V("DestLocationId", SqlDbType.Int, process.DestLocationId),
                V("DestEmpId", SqlDbType.Int, process.DestEmpId)
            };
        }
    }
}
