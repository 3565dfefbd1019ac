using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ToolMaintenance, the maintenance state of each tool for each maintenance
    /// plan of its master tool.
    /// </summary>
    public class ToolMaintenanceDb : IDbUpdater<WcfToolMaintenance>, IDbUpdaterBulk<WcfToolMaintenance>
    {
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// The rows are keyed by tool and plan, so no identity is involved either way.
        /// </summary>
        public ToolMaintenanceDb(DbConnection dbConnection, bool isUsingDbIdentity = false)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolMaintenance maintenance)
        {
            Write(@"INSERT INTO ToolMaintenance (ToolID, MasterMaintenanceID, DateLastMaintenance, Cycles, Uses, Issues, DueDate, WarningDate)
                VALUES (@toolId, @masterMaintenanceId, @dateLastMaintenance, @cycles, @uses, @issues, @dueDate, @warningDate)", maintenance);
        }

        public void Add(List<WcfToolMaintenance> maintenances)
        {
            maintenances.ForEach(Add);
        }

        public void Update(WcfToolMaintenance maintenance)
        {
            Write(@"UPDATE ToolMaintenance SET DateLastMaintenance = @dateLastMaintenance, Cycles = @cycles, Uses = @uses, Issues = @issues,
                DueDate = @dueDate, WarningDate = @warningDate WHERE ToolID = @toolId AND MasterMaintenanceID = @masterMaintenanceId", maintenance);
        }

        public void Delete(WcfToolMaintenance maintenance)
        {
            Execute(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID = @toolId AND MasterMaintenanceID = @masterMaintenanceId",
                V("@toolId", SqlDbType.Int, maintenance.ToolId), V("@masterMaintenanceId", SqlDbType.Int, maintenance.MasterMaintenanceId));
        }

        public void DeleteAllForToolId(int toolId)
        {
            Execute(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID = @toolId", V("@toolId", SqlDbType.Int, toolId));
        }

        /// <summary>
        /// Removes the plan from every tool.
        /// </summary>
        public void DeleteForToolInstances(int masterMaintenanceId)
        {
            Execute(mDbConnection, "DELETE FROM ToolMaintenance WHERE MasterMaintenanceID = @masterMaintenanceId", V("@masterMaintenanceId", SqlDbType.Int, masterMaintenanceId));
        }

        public void DeleteAllAssignedToDeactivatedTools()
        {
            Execute(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        /// <summary>
        /// Gives a copy of the maintenance to every active tool of the master tool that does not
        /// have the plan yet.
        /// </summary>
        public void AddForAllMasterToolInstances(WcfToolMaintenance maintenance, int masterToolId)
        {
            var toolIds = new WcfToolGetter(mDbConnection).FilterByMasterToolId(masterToolId, false).Select(t => t.ID);
            var getter = new WcfToolMaintenanceGetter(mDbConnection);
            foreach (int toolId in toolIds)
            {
                if (getter.GetByToolIdAndMasterMaintenanceId(toolId, maintenance.MasterMaintenanceId) == null)
                {
                    Add(new WcfToolMaintenance
                    {
                        ToolId = toolId,
                        MasterMaintenanceId = maintenance.MasterMaintenanceId,
                        DateLastMaintenance = maintenance.DateLastMaintenance,
                        Cycles = maintenance.Cycles,
                        Uses = maintenance.Uses,
                        Issues = maintenance.Issues,
                        DueDate = maintenance.DueDate,
                        WarningDate = maintenance.WarningDate
                    });
                }
            }
        }

        /// <summary>
        /// Sets the warning date of every tool on the plan to warningDays before its due date;
        /// without warning days or due date there is no warning date.
        /// </summary>
        public void UpdateWarningDateForAllMasterMaintInstances(int? warningDays, int masterMaintenanceId)
        {
            var getter = new WcfToolMaintenanceGetter(mDbConnection);
            var maintenances = getter.GetFiltered(new List<string> { getter.Alias + ".MasterMaintenanceID = @masterMaintenanceId" },
                new List<DbParameter> { DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, masterMaintenanceId) });
            foreach (var maintenance in maintenances)
            {
                maintenance.WarningDate = warningDays.HasValue && maintenance.DueDate.HasValue
                    ? maintenance.DueDate.Value.AddDays(-warningDays.Value)
                    : (DateTime?)null;
                Update(maintenance);
            }
        }

        public List<WcfToolMaintenance> GetAllForToolId(int toolId)
        {
            return new WcfToolMaintenanceGetter(mDbConnection).FilterByToolId(toolId);
        }

        /// <summary>
        /// Maintenances of active tools whose due date has come.
        /// </summary>
        public List<WcfToolMaintenance> GetListOfOverdueMaintenances(DateTime time)
        {
            return GetActive("{0}.DueDate <= @time", time);
        }

        /// <summary>
        /// Maintenances of active tools whose warning date has come but not their due date.
        /// </summary>
        public List<WcfToolMaintenance> GetListOfWarningMaintenances(DateTime time)
        {
            return GetActive("{0}.WarningDate <= @time AND ({0}.DueDate IS NULL OR {0}.DueDate > @time)", time);
        }

        private List<WcfToolMaintenance> GetActive(string filter, DateTime time)
        {
            var getter = new WcfToolMaintenanceGetter(mDbConnection);
            return getter.GetFiltered(new List<string> { string.Format(filter, getter.Alias), $"{getter.Alias}.ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 0)" },
                new List<DbParameter> { DalFactory.GetDbParameter("@time", SqlDbType.DateTime, time) });
        }

        private void Write(string sql, WcfToolMaintenance maintenance)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, maintenance.ToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, maintenance.MasterMaintenanceId));
                command.Parameters.Add(DalFactory.GetDbParameter("@dateLastMaintenance", SqlDbType.DateTime, maintenance.DateLastMaintenance));
                command.Parameters.Add(DalFactory.GetDbParameter("@cycles", SqlDbType.Int, (int?)maintenance.Cycles));
                command.Parameters.Add(DalFactory.GetDbParameter("@uses", SqlDbType.Int, (int?)maintenance.Uses));
                command.Parameters.Add(DalFactory.GetDbParameter("@issues", SqlDbType.Int, (int?)maintenance.Issues));
                command.Parameters.Add(DalFactory.GetDbParameter("@dueDate", SqlDbType.DateTime, maintenance.DueDate));
                command.Parameters.Add(DalFactory.GetDbParameter("@warningDate", SqlDbType.DateTime, maintenance.WarningDate));
                command.ExecuteNonQuery();
            }
        }
    }
}
