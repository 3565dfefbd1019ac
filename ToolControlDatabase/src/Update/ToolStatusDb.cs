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
    /// Data access for ToolStatus, the statuses set on tools: at most one row per tool and status.
    /// </summary>
    public class ToolStatusDb : IDbUpdater<WcfToolStatus>, IDbUpdaterBulk<WcfToolStatus>
    {
        /// <summary>
        /// What the statuses at a device ask of its andon light.
        /// </summary>
        [Flags]
        public enum DeviceStatusFlags
        {
            None = 0,
            ToolAlert = 1,
            DeviceAlert = 2,
            AndonCustomBehavior = 4,
            FullyCustomBehavior = 8
        }

        private readonly DbConnection mDbConnection;

        public ToolStatusDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolStatus status)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO ToolStatus (ToolID, StatusID, Info, EmployeeID, DateApplied)
                VALUES (@toolId, @statusId, @info, @employeeId, @dateApplied)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, status.ToolID));
                command.Parameters.Add(DalFactory.GetDbParameter("@statusId", SqlDbType.Int, status.StatusID));
                command.Parameters.Add(DalFactory.GetDbParameter("@info", SqlDbType.Int, status.Info));
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, status.EmployeeID));
                command.Parameters.Add(DalFactory.GetDbParameter("@dateApplied", SqlDbType.DateTime, status.DateApplied));
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfToolStatus> statuses)
        {
            statuses.ForEach(Add);
        }

        public void Delete(WcfToolStatus status)
        {
            Execute(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID = @toolId AND StatusID = @statusId",
                V("@toolId", SqlDbType.Int, status.ToolID), V("@statusId", SqlDbType.Int, status.StatusID));
        }

        public void DeleteAllForToolId(int toolId)
        {
            Execute(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID = @toolId", V("@toolId", SqlDbType.Int, toolId));
        }

        public void DeleteAllAssignedToDeactivatedTools()
        {
            Execute(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        public List<WcfToolStatus> GetListOfAllForToolId(int toolId)
        {
            return new WcfToolStatusGetter(mDbConnection).FilterByToolId(toolId);
        }

        public List<WcfToolStatus> GetListOfAllForStatusType(ToolStatuses status)
        {
            var getter = new WcfToolStatusGetter(mDbConnection);
            return getter.GetFiltered(new List<string> { getter.Alias + ".StatusID = @statusId" },
                new List<DbParameter> { DalFactory.GetDbParameter("@statusId", SqlDbType.Int, (int)status) });
        }

        /// <summary>
        /// Looks at the statuses of the active tools at the device and of the device's own tool.
        /// </summary>
        public DeviceStatusFlags GetAlertFlagsForDevice(int deviceLocationId)
        {
            var flags = DeviceStatusFlags.None;
            using (var command = DalFactory.GetDbCommand(@"SELECT st.GenerateAlert, st.AndonCustomBehavior,
                    CASE WHEN d.ToolID IS NULL THEN 0 ELSE 1 END AS IsDeviceTool
                FROM ToolStatus ts
                INNER JOIN Tools t ON t.ID = ts.ToolID
                INNER JOIN StatusTypes st ON st.ID = ts.StatusID
                LEFT JOIN Devices d ON d.ToolID = t.ID AND d.InventoryLocationID = @locationId
                WHERE t.Deactivated = 0 AND (t.DeviceLocationID = @locationId OR d.ToolID IS NOT NULL)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId));
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var statusType = new WcfStatusType { AndonCustomBehavior = Convert.ToInt32(dr["AndonCustomBehavior"]) };
                        if (Convert.ToBoolean(dr["GenerateAlert"]))
                        {
                            flags |= Convert.ToInt32(dr["IsDeviceTool"]) != 0 ? DeviceStatusFlags.DeviceAlert : DeviceStatusFlags.ToolAlert;
                        }
                        if (statusType.AndonLightBehavior != StatusTypeAndonCustomBehaviors.None)
                        {
                            flags |= statusType.SuppressCustomBehavior ? DeviceStatusFlags.FullyCustomBehavior : DeviceStatusFlags.AndonCustomBehavior;
                        }
                    }
                }
            }
            return flags;
        }

        /// <summary>
        /// The alerting statuses of active tools homed at the location or below it.
        /// </summary>
        public List<AlertDisplay> GetStatusAlertDisplayList(int locationId, Languages language)
        {
            return GetStatusAlertDisplayList(locationId, language, false);
        }

        /// <summary>
        /// The alerting statuses of active issued tools whose work location is at the location or
        /// below it.
        /// </summary>
        public List<AlertDisplay> GetStatusAlertDisplayListForWorkLocations(int locationId, Languages language)
        {
            return GetStatusAlertDisplayList(locationId, language, true);
        }

        private List<AlertDisplay> GetStatusAlertDisplayList(int locationId, Languages language, bool byWorkLocation)
        {
            var statusTypes = new WcfStatusTypeGetter(mDbConnection).GetAll().ToDictionary(st => st.Id);
            string languageCode = language.ToCultureString().Substring(0, 2);
            using (var command = DalFactory.GetDbCommand(@"SELECT ts.ToolID, mt.PartNumber, ts.StatusID, ts.EmployeeID, ts.DateApplied,
                    dev.ID AS DeviceLocationId, dev.Name AS DeviceName, e.DisplayName AS EmployeeName, it.LocationID AS WorkLocationId
                FROM ToolStatus ts
                INNER JOIN Tools t ON t.ID = ts.ToolID
                INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
                INNER JOIN StatusTypes st ON st.ID = ts.StatusID
                INNER JOIN Locations dev ON dev.ID = t.DeviceLocationID
                LEFT JOIN Employees e ON e.ID = ts.EmployeeID
                LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                INNER JOIN LocationsClosure tree ON tree.Descendant = " + (byWorkLocation ? "it.LocationID" : "t.HomeLocationID") + @"
                WHERE tree.Ancestor = @locationId AND t.Deactivated = 0 AND st.GenerateAlert = 1
                ORDER BY ts.DateApplied DESC", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                var alerts = new List<AlertDisplay>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        int statusId = Convert.ToInt32(dr["StatusID"]);
                        alerts.Add(new AlertDisplay(Convert.ToInt32(dr["ToolID"]), Convert.ToString(dr["PartNumber"]), statusId,
                            statusTypes.TryGetValue(statusId, out var statusType) ? statusType.NameText.ToString(languageCode) : statusId.ToString(),
                            Convert.ToInt32(dr["DeviceLocationId"]), Convert.ToString(dr["DeviceName"]),
                            dr["EmployeeID"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["EmployeeID"]),
                            dr["EmployeeName"] == DBNull.Value ? null : Convert.ToString(dr["EmployeeName"]),
                            Convert.ToDateTime(dr["DateApplied"]), byWorkLocation));
                    }
                }
                return alerts;
            }
        }
    }
}
