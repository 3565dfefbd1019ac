using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for LocalFileServers.
    /// </summary>
    public class LocalFileServerDb : IDbUpdater<WcfLocalFileServer>, IDbUpdaterBulk<WcfLocalFileServer>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        public LocalFileServerDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The service database, where configurations moved off a server are logged.
        /// </summary>
        public LocalFileServerDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfLocalFileServer server)
        {
            server.Id = Insert(mDbConnection, "LocalFileServers", mUseDbIdentity, "ID", server.Id, Values(server));
        }

        public void Add(List<WcfLocalFileServer> servers)
        {
            var db = new LocalFileServerDb(mDbConnection, false);
            servers.ForEach(db.Add);
        }

        public void Update(WcfLocalFileServer server)
        {
            DbRowHelper.Update(mDbConnection, "LocalFileServers", V("ID", SqlDbType.Int, server.Id), Values(server));
        }

        public void Delete(WcfLocalFileServer server)
        {
            Execute(mDbConnection, "UPDATE Configs SET LocalFileServerId = NULL WHERE LocalFileServerId = @id", V("@id", SqlDbType.Int, server.Id));
            DbRowHelper.Delete(mDbConnection, "LocalFileServers", V("ID", SqlDbType.Int, server.Id));
        }

        /// <summary>
        /// Points every location configuration using one server at another (null: none). Built
        /// with a LogInfo, each changed configuration is logged and returned.
        /// </summary>
        public List<WcfEventLog> SwapLocalFileServersAllConfigurations(int fromServerId, int? toServerId)
        {
            var logs = new List<WcfEventLog>();
            if (mLogInfo != null)
            {
                var configGetter = new WcfConfigGetter(mDbConnection);
                var treeDb = new LocationTreeDb(mDbConnection);
                var eventLogDb = new EventLogDb(mDbConnection, mUseDbIdentity);
                foreach (int locationId in ReadInts(mDbConnection, "SELECT LocationID FROM Configs WHERE LocalFileServerId = @id", V("@id", SqlDbType.Int, fromServerId)))
                {
                    WcfConfig previous = configGetter.GetByPrimaryKey(locationId);
                    WcfConfig changed = configGetter.GetByPrimaryKey(locationId);
                    if (previous == null)
                        continue;
                    changed.LocalFileServerId = toServerId;
                    List<WcfEventLog> events = ConfigChangeLogger.LogChanges(changed, previous, mLogInfo, locationId, treeDb.GetParentLocationLoggingForLocationId(locationId));
                    events.ForEach(eventLogDb.AddEventLog);
                    logs.AddRange(events);
                }
            }
            Execute(mDbConnection, "UPDATE Configs SET LocalFileServerId = @to WHERE LocalFileServerId = @from",
                V("@from", SqlDbType.Int, fromServerId), V("@to", SqlDbType.Int, toServerId));
            return logs;
        }

        private static DbValue[] Values(WcfLocalFileServer server)
        {
            return new[]
            {
                V("ServerPath", SqlDbType.NVarChar, server.ServerPath ?? string.Empty),
                V("Notes", SqlDbType.NVarChar, server.Notes ?? string.Empty)
            };
        }
    }
}
