using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ROIs, and the regions of the tools of a drawer that a prompt or audit
    /// shows.
    /// </summary>
    public class RoiDb : IDbUpdater<WcfRoi>, IDbUpdaterBulk<WcfRoi>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new regions.
        /// </summary>
        public RoiDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfRoi roi)
        {
            using (var command = DalFactory.GetDbCommand("INSERT INTO ROIs (" + (mUseDbIdentity ? string.Empty : "ID, ") + "X, Y, Width, Height)\n" +
                (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) +
                "\nVALUES (" + (mUseDbIdentity ? string.Empty : "@id, ") + "@x, @y, @width, @height);\n" +
                (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, roi);
                if (mUseDbIdentity)
                {
                    roi.ID = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the regions with their own IDs.
        /// </summary>
        public void Add(List<WcfRoi> rois)
        {
            var db = new RoiDb(mDbConnection, false);
            rois.ForEach(db.Add);
        }

        public void Update(WcfRoi roi)
        {
            using (var command = DalFactory.GetDbCommand("UPDATE ROIs SET X = @x, Y = @y, Width = @width, Height = @height WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, roi);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(int roiId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM ROIs WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, roiId));
                command.ExecuteNonQuery();
            }
        }

        public WcfRoi GetById(int roiId)
        {
            return new WcfRoiGetter(mDbConnection).GetByPrimaryKey(roiId);
        }

        public WcfRoi GetByPocketId(int pocketId)
        {
            return new WcfRoiGetter(mDbConnection).GetByPocketId(pocketId);
        }

        /// <summary>
        /// Issued active tools of the drawer, each with the region of its pocket.
        /// </summary>
        public List<Tuple<int, WcfRoi>> GetListIssuedForDrawer(int drawer)
        {
            return GetToolRois(drawer, "EXISTS (SELECT 1 FROM IssuedTools it WHERE it.ToolID = t.ID)");
        }

        /// <summary>
        /// Active tools of the drawer with a maintenance of one of the types that is due.
        /// </summary>
        public List<Tuple<int, WcfRoi>> GetListMaintenancedForDrawer(int drawer, int[] maintenanceTypeIds)
        {
            if (maintenanceTypeIds.Length == 0)
            {
                return new List<Tuple<int, WcfRoi>>();
            }
            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@now", SqlDbType.DateTime, DateTime.UtcNow) };
            return GetToolRois(drawer, @"EXISTS (SELECT 1 FROM ToolMaintenance tm INNER JOIN MasterMaintenance mm ON mm.ID = tm.MasterMaintenanceID
                WHERE tm.ToolID = t.ID AND tm.DueDate <= @now AND mm.MaintenanceTypeID IN (" + InList("@type", maintenanceTypeIds, parameters) + "))",
                parameters.ToArray());
        }

        /// <summary>
        /// Active tools of the drawer carrying an alerting status.
        /// </summary>
        public List<Tuple<int, WcfRoi>> GetListAlertedForDrawer(int drawer)
        {
            return GetToolRois(drawer, "EXISTS (SELECT 1 FROM ToolStatus ts INNER JOIN StatusTypes st ON st.ID = ts.StatusID WHERE ts.ToolID = t.ID AND st.GenerateAlert = 1)");
        }

        /// <summary>
        /// Active tools of the drawer carrying one of the statuses.
        /// </summary>
        public List<Tuple<int, WcfRoi>> GetListStatusedForDrawer(int drawer, int[] statusTypeIds)
        {
            if (statusTypeIds.Length == 0)
            {
                return new List<Tuple<int, WcfRoi>>();
            }
            var parameters = new List<DbParameter>();
            return GetToolRois(drawer, "EXISTS (SELECT 1 FROM ToolStatus ts WHERE ts.ToolID = t.ID AND ts.StatusID IN (" + InList("@status", statusTypeIds, parameters) + "))",
                parameters.ToArray());
        }

        /// <summary>
        /// The regions of the drawer's tools issued to the employee.
        /// </summary>
        public List<WcfRoi> GetListIssuedToUserForDrawer(int employeeId, int drawer)
        {
            return GetToolRois(drawer, "EXISTS (SELECT 1 FROM IssuedTools it WHERE it.ToolID = t.ID AND it.EmployeeID = @employeeId)",
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId)).Select(r => r.Item2).ToList();
        }

        /// <summary>
        /// The regions of the drawer's tools waiting for the employee to confirm them.
        /// </summary>
        public List<WcfRoi> GetListUndefinedStatusForDrawerCurrentUser(int drawer, int employeeId)
        {
            return GetToolRois(drawer, "EXISTS (SELECT 1 FROM ToolStatus ts WHERE ts.ToolID = t.ID AND ts.StatusID = @needsConfirm AND ts.EmployeeID = @employeeId)",
                DalFactory.GetDbParameter("@needsConfirm", SqlDbType.Int, (int)ToolStatuses.NeedsConfirm),
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId)).Select(r => r.Item2).ToList();
        }

        /// <summary>
        /// The regions of the drawer's tools waiting for someone other than the employee to
        /// confirm them.
        /// </summary>
        public List<WcfRoi> GetListUndefinedStatusForDrawerNotCurrentUser(int drawer, int employeeId)
        {
            return GetToolRois(drawer, "EXISTS (SELECT 1 FROM ToolStatus ts WHERE ts.ToolID = t.ID AND ts.StatusID = @needsConfirm AND (ts.EmployeeID IS NULL OR ts.EmployeeID <> @employeeId))",
                DalFactory.GetDbParameter("@needsConfirm", SqlDbType.Int, (int)ToolStatuses.NeedsConfirm),
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId)).Select(r => r.Item2).ToList();
        }

        /// <summary>
        /// Active tools (alias t) in the drawer that meet the condition, each with its pocket's
        /// region.
        /// </summary>
        private List<Tuple<int, WcfRoi>> GetToolRois(int drawer, string condition, params DbParameter[] parameters)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT t.ID AS ToolID, r.ID, r.X, r.Y, r.Width, r.Height FROM Tools t
                INNER JOIN Pockets p ON p.ID = t.PocketID
                INNER JOIN ROIs r ON r.ID = p.ROIID
                WHERE p.Drawer = @drawer AND t.Deactivated = 0 AND " + condition, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer));
                command.Parameters.AddRange(parameters);
                var rois = new List<Tuple<int, WcfRoi>>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        rois.Add(new Tuple<int, WcfRoi>(Convert.ToInt32(dr["ToolID"]), new WcfRoi
                        {
                            ID = Convert.ToInt32(dr["ID"]),
                            X = Convert.ToInt32(dr["X"]),
                            Y = Convert.ToInt32(dr["Y"]),
                            Width = Convert.ToInt32(dr["Width"]),
                            Height = Convert.ToInt32(dr["Height"])
                        }));
                    }
                }
                return rois;
            }
        }

        /// <summary>
        /// The parameter names of an IN list ("@name0, @name1, ..."); their parameters are added to
        /// parameters.
        /// </summary>
        private static string InList(string name, int[] ids, List<DbParameter> parameters)
        {
            parameters.AddRange(ids.Select((id, i) => DalFactory.GetDbParameter(name + i, SqlDbType.Int, id)));
            return string.Join(", ", ids.Select((id, i) => name + i));
        }

        private static void AddParameters(DbCommand command, WcfRoi roi)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, roi.ID));
            command.Parameters.Add(DalFactory.GetDbParameter("@x", SqlDbType.Int, roi.X));
            command.Parameters.Add(DalFactory.GetDbParameter("@y", SqlDbType.Int, roi.Y));
            command.Parameters.Add(DalFactory.GetDbParameter("@width", SqlDbType.Int, roi.Width));
            command.Parameters.Add(DalFactory.GetDbParameter("@height", SqlDbType.Int, roi.Height));
        }
    }
}
