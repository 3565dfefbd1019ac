using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for AuditTypes_Locations: the audit types offered at a location (Id1 the audit
    /// type, Id2 the location). A location offers the types assigned to it and to its ancestors.
    /// </summary>
    public class AuditTypesLocationsDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;
        private readonly LogInfo mLogInfo;

        public AuditTypesLocationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// The service database, where the caller's time and employee go with the change.
        /// </summary>
        public AuditTypesLocationsDb(LogInfo logInfo) : this(logInfo.DbConnection)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfIdRelation relation)
        {
            InsertRow(mDbConnection, "AuditTypes_Locations", V("AuditTypeID", SqlDbType.Int, relation.Id1), V("LocationID", SqlDbType.Int, relation.Id2));
        }

        public void Add(List<WcfIdRelation> relations)
        {
            LinkTableHelper.BulkAdd(mDbConnection, "AuditTypes_Locations", "AuditTypeID", "LocationID", relations);
        }

        /// <summary>
        /// Makes the audit types assigned directly to the location exactly the given ones. With a
        /// LogInfo, the result holds one event-log entry per added or removed link, and otherwise
        /// it is empty.
        /// </summary>
        public List<WcfEventLog> UpdateAuditTypesForLocation(int locationId, int[] auditTypeIds)
        {
            var (added, removed) = LinkTableHelper.ReplaceLinks(mDbConnection, "AuditTypes_Locations", "LocationID", locationId, "AuditTypeID", auditTypeIds);
            return LogLinks(added.Select(id => (id, locationId)), removed.Select(id => (id, locationId)));
        }

        /// <summary>
        /// Makes the locations the audit type is assigned to exactly the given ones, logged as
        /// UpdateAuditTypesForLocation logs them.
        /// </summary>
        public List<WcfEventLog> UpdateLocationsForAuditType(int auditTypeId, int[] locationIds)
        {
            var (added, removed) = LinkTableHelper.ReplaceLinks(mDbConnection, "AuditTypes_Locations", "AuditTypeID", auditTypeId, "LocationID", locationIds);
            return LogLinks(added.Select(id => (auditTypeId, id)), removed.Select(id => (auditTypeId, id)));
        }

        /// <summary>
        /// As AuditTypesStatusTypesDb logs its links: one entry per link, the audit type as the
        /// data id and the name of the location as the data.
        /// </summary>
        private List<WcfEventLog> LogLinks(IEnumerable<(int AuditTypeId, int LocationId)> added, IEnumerable<(int AuditTypeId, int LocationId)> removed)
        {
            var logItems = new List<WcfEventLog>();
            if (mLogInfo == null)
            {
                return logItems;
            }

            var locationGetter = new WcfLocationGetter(mDbConnection);
            var eventLogDb = new EventLogDb(mDbConnection, true);
            foreach (var (link, action) in added.Select(l => (l, LogActions.AddedToConfiguredAuditTypes))
                .Concat(removed.Select(l => (l, LogActions.RemovedFromConfiguredAuditTypes))))
            {
                var logItem = new WcfEventLog
                {
                    Action = action,
                    EventTime = mLogInfo.LogTime,
                    EmployeeId = mLogInfo.EmployeeId,
                    ParentSourceID = EventLog.ROOT_LOCATION_ID,
                    DataType = EventLogDataTypes.AuditType,
                    DataIDIs = link.AuditTypeId,
                    Data = locationGetter.GetByPrimaryKey(link.LocationId)?.Name
                };
                eventLogDb.AddEventLog(logItem);
                logItems.Add(logItem);
            }

            return logItems;
        }

        /// <summary>
        /// The audit types assigned to the location itself.
        /// </summary>
        public List<int> GetAuditTypesForLocation_Direct(int locationId)
        {
            return LinkTableHelper.GetLinked(mDbConnection, "AuditTypes_Locations", "LocationID", locationId, "AuditTypeID");
        }

        /// <summary>
        /// The audit types the location offers, from itself and its ancestors: one entry per
        /// assignment, the audit type id with the name of the location that holds it.
        /// </summary>
        public List<NameId> GetAuditTypeIdsForLocation_All(int locationId)
        {
            return GetFromAncestors(locationId, true);
        }

        /// <summary>
        /// As GetAuditTypeIdsForLocation_All without the location's own assignments.
        /// </summary>
        public List<NameId> GetAuditTypeIdsForLocation_Inherited(int locationId)
        {
            return GetFromAncestors(locationId, false);
        }

        private List<NameId> GetFromAncestors(int locationId, bool includeSelf)
        {
            return ReadRows(mDbConnection,
                @"SELECT atl.AuditTypeID, l.Name FROM AuditTypes_Locations AS atl
                    INNER JOIN LocationsClosure AS lc ON lc.Ancestor = atl.LocationID
                    INNER JOIN Locations AS l ON l.ID = atl.LocationID
                  WHERE lc.Descendant = @locationId" + (includeSelf ? string.Empty : " AND lc.Ancestor <> @locationId") + @"
                  ORDER BY atl.AuditTypeID, lc.Depth",
                r => new NameId(System.Convert.ToInt32(r[0]), r.IsDBNull(1) ? string.Empty : r.GetString(1)),
                V("@locationId", SqlDbType.Int, locationId));
        }
    }
}
