using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for IssuedTools, keyed by ToolID: a tool is issued to at most one employee at a
    /// time.
    /// </summary>
    public class IssuedToolDb : IDbUpdater<WcfIssuedTool>, IDbUpdaterBulk<WcfIssuedTool>
    {
        private readonly DbConnection mDbConnection;

        public IssuedToolDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIssuedTool issuedTool)
        {
            Write(@"INSERT INTO IssuedTools (ToolID, LoggingToolID, EmployeeID, LocationID, GenericID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior)
                VALUES (@toolId, @loggingToolId, @employeeId, @locationId, @genericId, @workOrder, @issuedTime, @inTransit, @quantity, @issueBehavior)", issuedTool);
        }

        public void Add(List<WcfIssuedTool> issuedTools)
        {
            issuedTools.ForEach(Add);
        }

        public void Update(WcfIssuedTool issuedTool)
        {
            Write(@"UPDATE IssuedTools SET LoggingToolID = @loggingToolId, EmployeeID = @employeeId, LocationID = @locationId, GenericID = @genericId,
                WorkOrder = @workOrder, IssuedTime = @issuedTime, InTransit = @inTransit, Quantity = @quantity, IssueBehavior = @issueBehavior
                WHERE ToolID = @toolId", issuedTool);
        }

        public void Delete(int toolId)
        {
            Execute(mDbConnection, "DELETE FROM IssuedTools WHERE ToolID = @toolId", V("@toolId", SqlDbType.Int, toolId));
        }

        public void DeleteAllAssignedToDeactivatedTools()
        {
            Execute(mDbConnection, "DELETE FROM IssuedTools WHERE ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        public WcfIssuedTool GetById(int toolId)
        {
            return new WcfIssuedToolGetter(mDbConnection).GetByPrimaryKey(toolId);
        }

        /// <summary>
        /// Active tools issued before the cutoff that do not carry the past due status yet.
        /// </summary>
        public List<WcfIssuedTool> GetListOfIssuedToolsNeedingPastDueStatusSet(DateTime cutoff)
        {
            var getter = new WcfIssuedToolGetter(mDbConnection);
            return getter.GetFiltered(new List<string>
            {
                $"{getter.Alias}.IssuedTime < @cutoff",
                $"{getter.Alias}.ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 0)",
                $"NOT EXISTS (SELECT 1 FROM ToolStatus WHERE ToolStatus.ToolID = {getter.Alias}.ToolID AND ToolStatus.StatusID = @pastDue)"
            }, PastDueParameters(cutoff));
        }

        /// <summary>
        /// Tools carrying the past due status that are no longer issued or were issued at or after
        /// the cutoff.
        /// </summary>
        public List<int> GetToolIdsNeedingPastDueStatusCleared(DateTime cutoff)
        {
            var ids = new List<int>();
            using (var command = DalFactory.GetDbCommand(@"SELECT ts.ToolID FROM ToolStatus ts
                LEFT JOIN IssuedTools it ON it.ToolID = ts.ToolID
                WHERE ts.StatusID = @pastDue AND (it.ToolID IS NULL OR it.IssuedTime >= @cutoff)", mDbConnection))
            {
                command.Parameters.AddRange(PastDueParameters(cutoff).ToArray());
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ids.Add(Convert.ToInt32(dr[0]));
                    }
                }
            }
            return ids;
        }

        private static List<DbParameter> PastDueParameters(DateTime cutoff)
        {
            return new List<DbParameter>
            {
                DalFactory.GetDbParameter("@cutoff", SqlDbType.DateTime, cutoff),
                DalFactory.GetDbParameter("@pastDue", SqlDbType.Int, (int)ToolStatuses.IssuedPastDue)
            };
        }

        /// <summary>
        /// The number of active tools of the device that are issued.
        /// </summary>
        public int GetCountOfIssuedFromDevice(int deviceLocationId)
        {
            return Convert.ToInt32(Scalar(mDbConnection, @"SELECT COUNT(*) FROM IssuedTools it INNER JOIN Tools t ON t.ID = it.ToolID
                WHERE t.DeviceLocationID = @locationId AND t.Deactivated = 0", V("@locationId", SqlDbType.Int, deviceLocationId)));
        }

        /// <summary>
        /// The number of active tools of the device that are issued or carry a status that takes
        /// them out of the device.
        /// </summary>
        public int GetCountOfIssuedAndManagedOutFromDevice(int deviceLocationId)
        {
            return Convert.ToInt32(Scalar(mDbConnection, @"SELECT COUNT(*) FROM Tools t
                WHERE t.DeviceLocationID = @locationId AND t.Deactivated = 0 AND
                (EXISTS (SELECT 1 FROM IssuedTools it WHERE it.ToolID = t.ID) OR
                 EXISTS (SELECT 1 FROM ToolStatus ts INNER JOIN StatusTypes st ON st.ID = ts.StatusID WHERE ts.ToolID = t.ID AND st.HideIssuedTool = 1))", V("@locationId", SqlDbType.Int, deviceLocationId)));
        }

        public List<DashboardIssuedToolDisplay> GetDashboardIssuedToolsForDevice(int deviceLocationId)
        {
            return GetDashboardIssuedTools("t.DeviceLocationID = @locationId", deviceLocationId);
        }

        public List<DashboardIssuedToolDisplay> GetDashboardIssuedToolsForWorkLocation(int workLocationId)
        {
            return GetDashboardIssuedTools("it.LocationID = @locationId", workLocationId);
        }

        private List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(string filter, int locationId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT it.ToolID, mt.PartNumber, t.DeviceLocationID, dev.Name AS DeviceName, it.EmployeeID,
                    e.DisplayName AS EmployeeName, it.LocationID, wl.Name AS WorkLocationName, lg.Name AS GenericName, it.WorkOrder, it.IssuedTime
                FROM IssuedTools it
                INNER JOIN Tools t ON t.ID = it.ToolID
                INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
                INNER JOIN Locations dev ON dev.ID = t.DeviceLocationID
                INNER JOIN Employees e ON e.ID = it.EmployeeID
                LEFT JOIN Locations wl ON wl.ID = it.LocationID
                LEFT JOIN LocationGenerics lg ON lg.ID = it.GenericID
                WHERE t.Deactivated = 0 AND " + filter + @"
                ORDER BY it.IssuedTime", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                var displays = new List<DashboardIssuedToolDisplay>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        displays.Add(new DashboardIssuedToolDisplay(Convert.ToInt32(dr["ToolID"]), Convert.ToString(dr["PartNumber"]),
                            Convert.ToInt32(dr["DeviceLocationID"]), Convert.ToString(dr["DeviceName"]), Convert.ToInt32(dr["EmployeeID"]),
                            Convert.ToString(dr["EmployeeName"]), dr["LocationID"] == DBNull.Value ? -1 : Convert.ToInt32(dr["LocationID"]),
                            dr["WorkLocationName"] == DBNull.Value ? null : Convert.ToString(dr["WorkLocationName"]),
                            dr["GenericName"] == DBNull.Value ? null : Convert.ToString(dr["GenericName"]),
                            dr["WorkOrder"] == DBNull.Value ? null : Convert.ToString(dr["WorkOrder"]),
                            Convert.ToDateTime(dr["IssuedTime"])));
                    }
                }
                return displays;
            }
        }

        private void Write(string sql, WcfIssuedTool issuedTool)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, issuedTool.ToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@loggingToolId", SqlDbType.Int, issuedTool.LoggingToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, issuedTool.EmployeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, issuedTool.LocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@genericId", SqlDbType.Int, issuedTool.GenericId));
                command.Parameters.Add(DalFactory.GetDbParameter("@workOrder", SqlDbType.NVarChar, issuedTool.WorkOrder));
                command.Parameters.Add(DalFactory.GetDbParameter("@issuedTime", SqlDbType.DateTime, issuedTool.IssuedTime));
                command.Parameters.Add(DalFactory.GetDbParameter("@inTransit", SqlDbType.Bit, issuedTool.InTransit));
                command.Parameters.Add(DalFactory.GetDbParameter("@quantity", SqlDbType.Decimal, issuedTool.Quantity));
                command.Parameters.Add(DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, (int)issuedTool.IssueBehavior));
                command.ExecuteNonQuery();
            }
        }
    }
}
