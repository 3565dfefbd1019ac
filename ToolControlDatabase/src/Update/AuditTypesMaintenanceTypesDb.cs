using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for AuditTypes_MaintenanceTypes: the maintenance types a maintenance audit
    /// covers (Id1 the audit type, Id2 the maintenance type).
    /// </summary>
    public class AuditTypesMaintenanceTypesDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public AuditTypesMaintenanceTypesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIdRelation relation)
        {
            InsertRow(mDbConnection, "AuditTypes_MaintenanceTypes", V("AuditTypeID", SqlDbType.Int, relation.Id1), V("MaintenanceTypeID", SqlDbType.Int, relation.Id2));
        }

        public void Add(List<WcfIdRelation> relations)
        {
            LinkTableHelper.BulkAdd(mDbConnection, "AuditTypes_MaintenanceTypes", "AuditTypeID", "MaintenanceTypeID", relations);
        }

        /// <summary>
        /// Makes the maintenance types of the audit type exactly the given ones. The link table
        /// has no event-log actions of its own, so the returned list is empty.
        /// </summary>
        public List<WcfEventLog> UpdateMaintenanceTypesForAuditType(int auditTypeId, int[] maintenanceTypeIds)
        {
            LinkTableHelper.ReplaceLinks(mDbConnection, "AuditTypes_MaintenanceTypes", "AuditTypeID", auditTypeId, "MaintenanceTypeID", maintenanceTypeIds);
            return new List<WcfEventLog>();
        }

        public List<int> GetMaintenanceTypesForAuditType(int auditTypeId)
        {
            return LinkTableHelper.GetLinked(mDbConnection, "AuditTypes_MaintenanceTypes", "AuditTypeID", auditTypeId, "MaintenanceTypeID");
        }
    }
}
