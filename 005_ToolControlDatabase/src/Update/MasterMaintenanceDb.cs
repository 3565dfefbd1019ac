using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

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

        private const string Columns = "MasterToolID, MaintenanceTypeID, OverdueDays, OverdueMaintCycles, OverdueUses, OverdueIssues, WarningDays, WarningMaintCycles, WarningUses, WarningIssues, InitialOverdueDays";

        public void Add(WcfMasterMaintenance maintenance)
        {
            using (var command = DalFactory.GetDbCommand("INSERT INTO MasterMaintenance (" + (mUseDbIdentity ? string.Empty : "ID, ") + Columns + ")\n" +
                (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) +
                "\nVALUES (" + (mUseDbIdentity ? string.Empty : "@id, ") + "@" + Columns.Replace(", ", ", @") + ");\n" +
                (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, maintenance);
                if (mUseDbIdentity)
                {
                    maintenance.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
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
            using (var command = DalFactory.GetDbCommand("UPDATE MasterMaintenance SET " + string.Join(", ", Array.ConvertAll(Columns.Split(','), c => c.Trim() + " = @" + c.Trim())) +
                " WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, maintenance);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(WcfMasterMaintenance maintenance)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM MasterMaintenance WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, maintenance.Id));
                command.ExecuteNonQuery();
            }
        }

        public WcfMasterMaintenance GetById(int id)
        {
            return new WcfMasterMaintenanceGetter(mDbConnection).GetByPrimaryKey(id);
        }

        public List<WcfMasterMaintenance> GetListForMasterToolId(int masterToolId)
        {
            return new WcfMasterMaintenanceGetter(mDbConnection).FilterByMasterToolId(masterToolId);
        }

        private static void AddParameters(DbCommand command, WcfMasterMaintenance maintenance)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, maintenance.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@MasterToolID", SqlDbType.Int, maintenance.MasterToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@MaintenanceTypeID", SqlDbType.Int, maintenance.MaintenanceTypeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@OverdueDays", SqlDbType.Int, maintenance.OverdueDays));
            command.Parameters.Add(DalFactory.GetDbParameter("@OverdueMaintCycles", SqlDbType.Int, maintenance.OverdueMaintCycles));
            command.Parameters.Add(DalFactory.GetDbParameter("@OverdueUses", SqlDbType.Int, maintenance.OverdueUses));
            command.Parameters.Add(DalFactory.GetDbParameter("@OverdueIssues", SqlDbType.Int, maintenance.OverdueIssues));
            command.Parameters.Add(DalFactory.GetDbParameter("@WarningDays", SqlDbType.Int, maintenance.WarningDays));
            command.Parameters.Add(DalFactory.GetDbParameter("@WarningMaintCycles", SqlDbType.Int, maintenance.WarningMaintCycles));
            command.Parameters.Add(DalFactory.GetDbParameter("@WarningUses", SqlDbType.Int, maintenance.WarningUses));
            command.Parameters.Add(DalFactory.GetDbParameter("@WarningIssues", SqlDbType.Int, maintenance.WarningIssues));
            command.Parameters.Add(DalFactory.GetDbParameter("@InitialOverdueDays", SqlDbType.Int, maintenance.InitialOverdueDays));
        }
    }
}
