using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Groups of employees.
    /// </summary>
    public class GroupDb : IDbUpdater<WcfGroup>, IDbUpdaterBulk<WcfGroup>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        public GroupDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The service database, where moved groups are logged.
        /// </summary>
        public GroupDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfGroup group)
        {
            group.Id = Insert(mDbConnection, "Groups", mUseDbIdentity, "ID", group.Id, Values(group));
        }

        public void Add(List<WcfGroup> groups)
        {
            var db = new GroupDb(mDbConnection, false);
            groups.ForEach(db.Add);
        }

        public void Update(WcfGroup group)
        {
            DbRowHelper.Update(mDbConnection, "Groups", V("ID", SqlDbType.Int, group.Id), Values(group));
        }

        /// <summary>
        /// Frees the name when another group holds it (databases that take rows from the service).
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToGroup(int groupId, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "Groups", "Name", name, groupId);
        }

        /// <summary>
        /// Gives the groups homed at one location another home (the location is being
        /// deactivated). Built with a LogInfo, each move is logged and returned.
        /// </summary>
        public List<WcfEventLog> MigrateGroupHomeLocations(int fromLocationId, int toLocationId)
        {
            var logs = new List<WcfEventLog>();
            if (mLogInfo != null)
            {
                var eventLogDb = new EventLogDb(mDbConnection, mUseDbIdentity);
                foreach (WcfGroup previous in new WcfGroupGetter(mDbConnection).GetAll().Where(g => g.HomeLocationId == fromLocationId))
                {
                    var moved = new WcfGroup { Id = previous.Id, Name = previous.Name, Deactivated = previous.Deactivated, HomeLocationId = toLocationId };
                    List<WcfEventLog> events = GroupChangeLogger.LogChanges(moved, previous, mLogInfo);
                    events.ForEach(eventLogDb.AddEventLog);
                    logs.AddRange(events);
                }
            }
            Execute(mDbConnection, "UPDATE Groups SET HomeLocationID = @to WHERE HomeLocationID = @from",
                V("@from", SqlDbType.Int, fromLocationId), V("@to", SqlDbType.Int, toLocationId));
            return logs;
        }

        private static DbValue[] Values(WcfGroup group)
        {
            return new[]
            {
                V("Deactivated", SqlDbType.Bit, group.Deactivated),
                V("Name", SqlDbType.NVarChar, group.Name ?? string.Empty),
                V("HomeLocationID", SqlDbType.Int, group.HomeLocationId)
            };
        }
    }
}
