using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for AuditTypes (the kinds of drawer audit a device offers) and their names.
    /// </summary>
    public class AuditTypeDb : IDbUpdater<WcfAuditType>, IDbUpdaterBulk<WcfAuditType>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public AuditTypeDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfAuditType auditType)
        {
            int textId = TextTableDb.AddText(mDbConnection, mUseDbIdentity, auditType.CustomText);
            auditType.Id = Insert(mDbConnection, "AuditTypes", mUseDbIdentity, "ID", auditType.Id, Values(auditType, textId));
        }

        public void Add(List<WcfAuditType> auditTypes)
        {
            var db = new AuditTypeDb(mDbConnection, false);
            auditTypes.ForEach(db.Add);
        }

        public void Update(WcfAuditType auditType)
        {
            int textId = TextTableDb.UpdateText(mDbConnection, mUseDbIdentity, "AuditTypes", "CustomTextID", "ID", auditType.Id, auditType.CustomText);
            DbRowHelper.Update(mDbConnection, "AuditTypes", V("ID", SqlDbType.Int, auditType.Id), Values(auditType, textId));
        }

        /// <summary>
        /// Deletes the audit type with its location, status type and maintenance type links.
        /// </summary>
        public void Delete(WcfAuditType auditType)
        {
            DbRowHelper.Delete(mDbConnection, "AuditTypes_Locations", V("AuditTypeID", SqlDbType.Int, auditType.Id));
            DbRowHelper.Delete(mDbConnection, "AuditTypes_StatusTypes", V("AuditTypeID", SqlDbType.Int, auditType.Id));
            DbRowHelper.Delete(mDbConnection, "AuditTypes_MaintenanceTypes", V("AuditTypeID", SqlDbType.Int, auditType.Id));
            TextTableDb.DeleteRowAndText(mDbConnection, "AuditTypes", "CustomTextID", "ID", auditType.Id);
        }

        /// <summary>
        /// Frees the name when another audit type holds it (databases that take rows from the
        /// service).
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "AuditTypes", "Name", name, id);
        }

        /// <summary>
        /// The audit types assigned to the location or any of its ancestors.
        /// </summary>
        public List<WcfAuditType> GetAuditTypesForLocation(int locationId)
        {
            return new WcfAuditTypeGetter(mDbConnection).FilterByLocation(locationId);
        }

        public List<int> GetMaintenanceTypeIdsForAuditTypeId(int auditTypeId)
        {
            return LinkTableHelper.GetLinked(mDbConnection, "AuditTypes_MaintenanceTypes", "AuditTypeID", auditTypeId, "MaintenanceTypeID");
        }

        public List<int> GetStatusTypeIdsForAuditTypeId(int auditTypeId)
        {
            return LinkTableHelper.GetLinked(mDbConnection, "AuditTypes_StatusTypes", "AuditTypeID", auditTypeId, "StatusTypeID");
        }

        private static DbValue[] Values(WcfAuditType auditType, int textId)
        {
            return new[]
            {
                V("Name", SqlDbType.NVarChar, auditType.Name ?? string.Empty),
                V("CustomTextID", SqlDbType.Int, textId),
                V("ConfirmationType", SqlDbType.Int, (int)auditType.ConfirmationType),
                V("ToolType", SqlDbType.Int, (int)auditType.ToolType),
                V("DualUser", SqlDbType.Bit, auditType.DualUser),
                V("AssumeConfirm", SqlDbType.Bit, auditType.AssumeConfirm)
            };
        }
    }
}
