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
    /// Data access for MasterMaintenance, the maintenance plans of master tools.
    /// </summary>
    public class MasterMaintenanceDb : IDbUpdater<WcfMasterMaintenance>, IDbUpdaterBulk<WcfMasterMaintenance>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new plans.
        /// </summary>
        public MasterMaintenanceDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfMasterMaintenance maintenance)
        {
            maintenance.Id = Insert(mDbConnection, "MasterMaintenance", mUseDbIdentity, "ID", maintenance.Id, Values(maintenance));
        }

        /// <summary>
        /// Writes the plans with their own IDs.
        /// </summary>
        public void Add(List<WcfMasterMaintenance> maintenances)
        {
            var db = new MasterMaintenanceDb(mDbConnection, false);
            maintenances.ForEach(db.Add);
        }

        public void Update(WcfMasterMaintenance maintenance)
        {
            DbRowHelper.Update(mDbConnection, "MasterMaintenance", V("ID", SqlDbType.Int, maintenance.Id), Values(maintenance));
        }

        public void Delete(WcfMasterMaintenance maintenance)
        {
            DbRowHelper.Delete(mDbConnection, "MasterMaintenance", V("ID", SqlDbType.Int, maintenance.Id));
        }

        public WcfMasterMaintenance GetById(int id)
        {
            return new WcfMasterMaintenanceGetter(mDbConnection).GetByPrimaryKey(id);
        }

        public List<WcfMasterMaintenance> GetListForMasterToolId(int masterToolId)
        {
            return new WcfMasterMaintenanceGetter(mDbConnection).FilterByMasterToolId(masterToolId);
        }

        private static DbValue[] Values(WcfMasterMaintenance maintenance)
        {
            return new[]
            {
                V("MasterToolID", SqlDbType.Int, maintenance.MasterToolId),
                V("MaintenanceTypeID", SqlDbType.Int, maintenance.MaintenanceTypeId),
                V("OverdueDays", SqlDbType.Int, maintenance.OverdueDays),
                V("OverdueMaintCycles", SqlDbType.Int, maintenance.OverdueMaintCycles),
                V("OverdueUses", SqlDbType.Int, maintenance.OverdueUses),
                V("OverdueIssues", SqlDbType.Int, maintenance.OverdueIssues),
                V("WarningDays", SqlDbType.Int, maintenance.WarningDays),
                V("WarningMaintCycles", SqlDbType.Int, maintenance.WarningMaintCycles),
                V("WarningUses", SqlDbType.Int, maintenance.WarningUses),
                V("WarningIssues", SqlDbType.Int, maintenance.WarningIssues),
                V("InitialOverdueDays", SqlDbType.Int, maintenance.InitialOverdueDays)
            };
        }
    }
}
