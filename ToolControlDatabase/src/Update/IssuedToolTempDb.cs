/*
 * Builds four SQLite temporary tables of issued tools on one open connection and answers dashboard
 * queries from them. The constructor copies IssuedTools into a system-wide pair of tables, split
 * by whether the tool carries a status that hides issued tools, then narrows each of those to a
 * filtered table for one location subtree. ExecuteAction is the only way to get an instance: under
 * a process-wide lock it opens a connection, builds the tables, runs the caller's action and drops
 * the tables in Dispose. The query methods only read these tables, joined with the permanent
 * Locations, Employees, Devices and status tables.
 */
namespace ToolControlDatabase.Update
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using ToolControlDatabase.DisplayClasses;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;
    using ToolControlSystem.Wcf;
    using static ToolControlDatabase.DalFactory;

    /// <summary>This class is used to take issued tools and create a list of filtered issued tools in a temporary table.</summary>
    public class IssuedToolTempDb : IDisposable
    {
        // Member variables
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// The System tables hold every issued row and the Filtered tables hold the subset under
        /// the filter location; within each pair, Issued and OutOfBox are split by whether the tool
        /// has a status whose type sets HideIssuedTool.
        /// </summary>
        private readonly string ISSUED_SYSTEM_TEMP_TABLE_NAME = "IssuedSystemTemp";
        private readonly string OUTOFBOX_SYSTEM_TEMP_TABLE_NAME = "OutOfBoxSystemTemp";
        private readonly string ISSUED_FILTERED_TEMP_TABLE_NAME = "IssuedFilteredTemp";
        private readonly string OUTOFBOX_FILTERED_TEMP_TABLE_NAME = "OutOfBoxFilteredTemp";
        /// <summary>
        /// Static, so it serializes every ExecuteAction call across all instances and threads in
        /// the process, from table creation through the action to the drop.
        /// </summary>
        private static readonly object mLockObject = new object();

        /// <summary>Class constructor</summary>
        /// <param name="dbConnection"></param>
        /// <param name="filterLocationId"></param>
        private IssuedToolTempDb(DbConnection dbConnection, int filterLocationId)
        {
            // SQLEngine comes from the statically imported DalFactory; the SQL in this class
            // relies on SQLite's CREATE TEMPORARY TABLE ... AS, IFNULL and DROP TABLE IF EXISTS,
            // so any other engine is refused before any table is made.
            if (SQLEngine != SQLEngineType.SQLite)
            {
                throw new NotSupportedException("This module only supports SQLITE DAL");
            }
            mDbConnection = dbConnection;

            // Tables are built in the constructor, so every query method can assume all four exist
            // on mDbConnection.
            CreateTempTables(filterLocationId);
        }

        /// <summary>Creates the necessary tables to performing querying.</summary>
        private void CreateTempTables(int filterLocationId)
        {
            // Each issued row gets Quantity 1.0, so SUM(Quantity) later equals the row count; e.g.
            // three issued rows sum to 3.0. Tools with any status whose type has HideIssuedTool =
            // 1 are left out here and go to the out-of-box table instead.
            using (DbCommand command = GetDbCommand(
            string.Format
            (@"
CREATE TEMPORARY TABLE {0} AS
SELECT
   issued.EmployeeID
  ,issued.ToolID
  ,issued.LocationID
  ,t.HomeLocationID
  ,t.DeviceLocationID
  ,1.0 AS Quantity
FROM IssuedTools issued
INNER JOIN Tools t ON t.ID = issued.ToolID
WHERE
issued.ToolID NOT IN
 (
   SELECT
      ts.ToolID
   FROM ToolStatus ts
   INNER JOIN StatusTypes st ON st.ID = ts.StatusID
   WHERE st.HideIssuedTool = 1
);", ISSUED_SYSTEM_TEMP_TABLE_NAME), mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            // Same columns as the table above but with IN instead of NOT IN, so it takes the
            // issued rows of tools that carry a hiding status.
            using (DbCommand command = GetDbCommand(
            string.Format
            (@"
CREATE TEMPORARY TABLE {0} AS
SELECT
   issued.EmployeeID
  ,issued.ToolID
  ,issued.LocationID
  ,t.HomeLocationID
  ,t.DeviceLocationID
  ,1.0 AS Quantity
FROM IssuedTools issued
INNER JOIN Tools t ON t.ID = issued.ToolID
WHERE
issued.ToolID IN
 (
   SELECT
      ts.ToolID
   FROM ToolStatus ts
   INNER JOIN StatusTypes st ON st.ID = ts.StatusID
   WHERE st.HideIssuedTool = 1
);", OUTOFBOX_SYSTEM_TEMP_TABLE_NAME), mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            // The filtered tables read from the system tables, so they must be created after them.
            // A row is kept when either its tool's home location or its current location is a
            // descendant of the filter location in LocationsClosure.
            using (DbCommand command = GetDbCommand(
            string.Format
            (@"
CREATE TEMPORARY TABLE {0} AS
SELECT
   issued.EmployeeID
  ,issued.ToolID
  ,issued.LocationID
  ,issued.HomeLocationID
  ,issued.DeviceLocationID
  ,issued.Quantity
FROM {1} issued
WHERE
(
  issued.HomeLocationID IN
  (
    Select Descendant
     FROM LocationsClosure tree
     WHERE tree.Ancestor = @filterlocationID
  )
  OR
  issued.LocationID IN
  (
    Select Descendant
    FROM LocationsClosure tree
    WHERE tree.Ancestor = @filterlocationID
  )
);", ISSUED_FILTERED_TEMP_TABLE_NAME, ISSUED_SYSTEM_TEMP_TABLE_NAME), mDbConnection))
            {
                // The filter id is bound as a parameter, while the table names are formatted in
                // from the fixed fields.
                command.Parameters.Add(GetDbParameter("@filterlocationID", System.Data.SqlDbType.Int, filterLocationId));
                command.ExecuteNonQuery();
            }

            // Applies the same location filter to the out-of-box rows.
            using (DbCommand command = GetDbCommand(
            string.Format
            (@"
CREATE TEMPORARY TABLE {0} AS
SELECT
   issued.EmployeeID
  ,issued.ToolID
  ,issued.LocationID
  ,issued.HomeLocationID
  ,issued.DeviceLocationID
  ,issued.Quantity
FROM {1} issued
WHERE
(
  issued.HomeLocationID IN
  (
    Select Descendant
     FROM LocationsClosure tree
     WHERE tree.Ancestor = @filterlocationID
  )
  OR
  issued.LocationID IN
  (
    Select Descendant
    FROM LocationsClosure tree
    WHERE tree.Ancestor = @filterlocationID
  )
);", OUTOFBOX_FILTERED_TEMP_TABLE_NAME, OUTOFBOX_SYSTEM_TEMP_TABLE_NAME), mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@filterlocationID", System.Data.SqlDbType.Int, filterLocationId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Locks execution which makes the parent todo with the current dbConnection and filterLocationId.</summary>
        /// <param name="theAction"></param>
        /// <param name="filterLocationId"></param>
        public static void ExecuteAction(System.Data.Common.DbConnectionStringBuilder dbConnectionString, int filterLocationId, Action<DbConnection, IssuedToolTempDb> theAction)
        {
            lock (mLockObject)
            {
                // The connection is opened here and disposed after the action; SQLite temporary
                // tables belong to the connection that created them, so the action must run its
                // queries on the dbConnection it receives.
                using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    // Dispose drops the tables before the connection is disposed; if the
                    // constructor throws partway, no instance exists to dispose, and closing the
                    // connection discards whatever tables were already created.
                    using (var issuedToolTemp = new IssuedToolTempDb(dbConnection, filterLocationId))
                    {
                        theAction(dbConnection, issuedToolTemp);
                    }
                }
            }
        }

        /// <summary>
        /// Drops all four tables in one command; IF EXISTS lets the drop succeed for any table that
        /// does not exist.
        /// </summary>
        public void Dispose()
        {
            using (DbCommand command = GetDbCommand
            (string.Format
            (@"
DROP TABLE IF EXISTS {0};
DROP TABLE IF EXISTS {1};
DROP TABLE IF EXISTS {2};
DROP TABLE IF EXISTS {3};
",
ISSUED_SYSTEM_TEMP_TABLE_NAME, ISSUED_FILTERED_TEMP_TABLE_NAME, OUTOFBOX_SYSTEM_TEMP_TABLE_NAME, OUTOFBOX_FILTERED_TEMP_TABLE_NAME)
            , mDbConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        #region Query functions

        /// <summary>Returns all the issued tools in the current filter.</summary>
        /// <returns></returns>
        public SystemStatusDataDisplay GetFilteredSystemStatusDisplay()
        {
            return GetSystemStatusDataDisplay(ISSUED_FILTERED_TEMP_TABLE_NAME, OUTOFBOX_FILTERED_TEMP_TABLE_NAME);
        }

        /// <summary>Returns all the issued tools in the full system.</summary>
        /// <returns></returns>
        public SystemStatusDataDisplay GetTotalSystemStatusDisplay()
        {
            return GetSystemStatusDataDisplay(ISSUED_SYSTEM_TEMP_TABLE_NAME, OUTOFBOX_SYSTEM_TEMP_TABLE_NAME);
        }

        /// <summary>
        /// Fills one SystemStatusDataDisplay with three separate queries on the given pair of
        /// tables. On an empty table SUM returns NULL, which IFNULL turns into 0, and COUNT returns
        /// 0, so each query yields one row of numbers and Read is called once.
        /// </summary>
        private SystemStatusDataDisplay GetSystemStatusDataDisplay(string targetTableName, string outOfBoxTableName)
        {
            var retVal = new SystemStatusDataDisplay();

            using (DbCommand command = GetDbCommand
            (string.Format
            (@"
SELECT
   IFNULL(SUM(Quantity), 0)
  ,COUNT(DISTINCT EmployeeID)
  ,COUNT(DISTINCT DeviceLocationID)
FROM {0}
", targetTableName)
            , mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The quantity sum comes back as a real, e.g. 3.0, which Convert.ToInt32
                        // turns into 3.
                        retVal.ToolsIssued = Convert.ToInt32(reader[0]);
                        retVal.UsersWithIssued = Convert.ToInt32(reader[1]);
                        retVal.DevicesWithIssued = Convert.ToInt32(reader[2]);
                    }
                }
            }

            // COUNT(DISTINCT) counts each tool once even if it has several alerting statuses or
            // several issued rows.
            using (DbCommand command = GetDbCommand
            (string.Format(@"
SELECT
  COUNT(DISTINCT fi.ToolID) FROM {0} fi
INNER JOIN ToolStatus ts ON ts.ToolID = fi.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1
", targetTableName)
            , mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        retVal.ToolsIssuedAlerts = Convert.ToInt32(reader[0]);
                    }
                }
            }

            // Out-of-box tools are only summed here, not split by employee or device.
            using (DbCommand command = GetDbCommand(string.Format(@"
SELECT
   IFNULL(SUM(Quantity), 0)
FROM {0}
", outOfBoxTableName)
            , mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        retVal.ToolsIssuedManagedOutOfBox = Convert.ToInt32(reader[0]);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Ranks non-work locations by issued quantity in the filtered table, largest first,
        /// returning at most numEntriesToTake entries. Each issued row adds its quantity under its
        /// DeviceLocationID and again under its non-null LocationID; e.g. a row with
        /// DeviceLocationID 5 and LocationID 9 adds 1 to location 5 and 1 to location 9. Only ids
        /// matching a Locations row whose type is not WorkLocation are kept.
        /// </summary>
        public List<BarChartEntry> GetTopDevicesWithIssuedTools(int numEntriesToTake)
        {
            // The query body starts at the column list; SelectTop receives the @numEntries name,
            // which the parameter added below fills.
            using (DbCommand command = GetDbCommand
            (SelectTop(string.Format
            (@"
   loc.Id
  ,loc.Name
  ,rankings.total
FROM (
SELECT id as id, SUM(qty) as Total FROM
(  SELECT
   DeviceLocationID AS id
  ,Quantity AS qty
FROM {0} it

UNION ALL

  SELECT
   LocationID AS id
  ,Quantity AS qty
FROM {1} it
WHERE LocationID IS NOT NULL
) tmp
GROUP BY id
) as rankings
INNER JOIN Locations loc ON loc.Id = rankings.id AND loc.LocationType != {2}
ORDER BY total DESC
", ISSUED_FILTERED_TEMP_TABLE_NAME, ISSUED_FILTERED_TEMP_TABLE_NAME, (int)LocationTypes.WorkLocation),
                "@numEntries"), mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@numEntries", System.Data.SqlDbType.Int, numEntriesToTake));

                var retList = new List<BarChartEntry>();
                using (var reader = command.ExecuteReader())
                {
                    // Rows arrive in descending total, so the first row's total is the largest and
                    // becomes the scale maximum for every bar; maxValue stays 1 only when no row
                    // is read, and then the list is empty.
                    bool isFirst = false;
                    int maxValue = 1;
                    while (reader.Read())
                    {
                        if (!isFirst)
                        {
                            isFirst = true;
                            maxValue = Convert.ToInt32(reader[2]);
                        }
                        retList.Add(new BarChartEntry(Convert.ToInt32(reader[0]), Convert.ToString(reader[1]), Convert.ToInt32(reader[0])
                        , Convert.ToInt32(reader[2]), maxValue, HotLinkTargetTypes.LocationsTab));
                    }
                }

                return retList;
            }
        }

        /// <summary>
        /// Same ranking as the device chart, but each filtered issued row counts once under its
        /// LocationID, and only locations of WorkLocation type are kept.
        /// </summary>
        public List<BarChartEntry> GetTopWorkLocationsWithIssuedTools(int numEntriesToTake)
        {
            using (DbCommand command = GetDbCommand
            (SelectTop(string.Format(@"
   loc.Id
  ,loc.Name
  ,rankings.total
FROM (
  SELECT
   LocationID AS id
  ,SUM(Quantity) AS Total
FROM {0} it
GROUP BY LocationID
) as rankings
INNER JOIN Locations loc ON loc.Id = rankings.id AND loc.LocationType = {1}
ORDER BY total DESC
", ISSUED_FILTERED_TEMP_TABLE_NAME, (int)LocationTypes.WorkLocation),
                "@numEntries"), mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@numEntries", System.Data.SqlDbType.Int, numEntriesToTake));

                var retList = new List<BarChartEntry>();
                using (var reader = command.ExecuteReader())
                {
                    bool isFirst = false;
                    int maxValue = 1;
                    while (reader.Read())
                    {
                        if (!isFirst)
                        {
                            isFirst = true;
                            maxValue = Convert.ToInt32(reader[2]);
                        }
                        retList.Add(new BarChartEntry(Convert.ToInt32(reader[0]), Convert.ToString(reader[1]), Convert.ToInt32(reader[0])
                       , Convert.ToInt32(reader[2]), maxValue, HotLinkTargetTypes.LocationsTab));
                    }
                }

                return retList;
            }
        }

        /// <summary>
        /// Ranks employees by the quantity of filtered issued rows they hold; the employee's home
        /// location id fills the third argument and both hot links target the employees tab. The
        /// total sits in column 3 here because of the extra HomeLocationId column.
        /// </summary>
        public List<BarChartEntry> GetTopEmployeesWithIssuedTools(int numEntriesToTake)
        {
            using (DbCommand command = GetDbCommand
            (SelectTop(string.Format(@"
   e.Id
  ,e.DisplayName
  ,e.HomeLocationId
  ,rankings.total
FROM (
  SELECT
   EmployeeId AS id
  ,SUM(Quantity) AS Total
FROM {0} it
GROUP BY EmployeeID
) as rankings
INNER JOIN Employees e ON e.Id = rankings.id
ORDER BY total DESC
", ISSUED_FILTERED_TEMP_TABLE_NAME), "@numEntries"), mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@numEntries", System.Data.SqlDbType.Int, numEntriesToTake));

                var retList = new List<BarChartEntry>();
                using (var reader = command.ExecuteReader())
                {
                    bool isFirst = false;
                    int maxValue = 1;
                    while (reader.Read())
                    {
                        if (!isFirst)
                        {
                            isFirst = true;
                            maxValue = Convert.ToInt32(reader[3]);
                        }
                        retList.Add(new BarChartEntry(Convert.ToInt32(reader[0]), Convert.ToString(reader[1]), Convert.ToInt32(reader[2])
                       , Convert.ToInt32(reader[3]), maxValue, new List<HotLinkTargetTypes>() { HotLinkTargetTypes.EmployeesTab, HotLinkTargetTypes.EmployeesTab }));
                    }
                }

                return retList;
            }
        }

        /// <summary>
        /// Returns one status row per device whose inventory location lies under filterLocationId
        /// and is not deactivated, ordered by device alerts, tool alerts, issued count and
        /// out-of-box count, all descending. Issued, out-of-box and employee counts come from the
        /// system-wide tables, matching rows whose device location or current location is the
        /// device's inventory location; the location filter limits which devices are shown, not
        /// what is counted. Tool alerts use the filtered table.
        /// </summary>
        public List<DashboardStatusDisplay> GetDeviceStatusList(int filterLocationId)
        {
            // Each counting subquery groups over every device, so every shown device finds its row
            // and those counts are never NULL; the alert subqueries use INNER JOINs and can miss a
            // device, hence their IFNULL. COUNT(ts.StatusID) counts status rows, so a tool with
            // two alerting statuses adds 2.
            using (DbCommand command = GetDbCommand
            (string.Format(@"
 SELECT
  loc.ID AS locID
 ,loc.Name
 ,loc.LocationType
 ,issuedQuery.issuedCount as issuedCount
 ,issuedEmp.employeesWithIssuedCount
 ,IFNULL(alertsToolCount.alertCount, 0) as toolAlerts
 ,IFNULL(devManagedOutCnt.deviceManagedOutCount, 0) as deviceManagedOut
 ,outofBoxQuery.issuedCount as outOfBoxCount
 ,IFNULL(deviceAlertCount.alertCount, 0) as deviceAlerts
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
INNER JOIN LocationsClosure tree ON dev.InventoryLocationID = tree.Descendant
LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
LEFT JOIN {0} fi ON fi.DeviceLocationID = loc.ID OR fi.LocationID = loc.ID
GROUP BY dev.InventoryLocationID
) AS issuedQuery ON issuedQuery.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
LEFT JOIN {1} fi ON fi.DeviceLocationID = loc.ID OR fi.LocationID = loc.ID
GROUP BY dev.InventoryLocationID
) AS outofBoxQuery ON outofBoxQuery.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(DISTINCT fi.EmployeeID) AS employeesWithIssuedCount
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
LEFT JOIN {2} fi ON fi.DeviceLocationID = loc.ID OR fi.LocationID = loc.ID
GROUP BY dev.InventoryLocationID
) AS issuedEmp ON issuedEMp.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
  ,COUNT(ts.StatusID) AS alertCount
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
INNER JOIN Tools t ON t.DeviceLocationID = loc.ID OR t.ID IN
(
    SELECT ToolID FROM {3} as fi
	WHERE fi.LocationID = loc.ID
)
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
t.ID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY dev.InventoryLocationID
) AS alertsToolCount ON alertsToolCount.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS deviceManagedOutCount
FROM Devices dev
INNER JOIN Tools t ON t.ID = dev.ToolID
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.HideIssuedTool = 1 
GROUP BY dev.InventoryLocationID
) AS devManagedOutCnt ON devManagedOutCnt.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS alertCount
FROM Devices dev
INNER JOIN Tools t ON t.ID = dev.ToolID
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
t.ID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY dev.InventoryLocationID
) AS deviceAlertCount ON deviceAlertCount.InventoryLocationID = dev.InventoryLocationID

WHERE loc.Deactivated = 0 AND tree.Ancestor = @filterLocationId
ORDER BY deviceAlerts DESC, toolAlerts DESC, issuedCount DESC, outOfBoxCount DESC
", ISSUED_SYSTEM_TEMP_TABLE_NAME, OUTOFBOX_SYSTEM_TEMP_TABLE_NAME, ISSUED_SYSTEM_TEMP_TABLE_NAME, ISSUED_FILTERED_TEMP_TABLE_NAME), mDbConnection))
            {
                // Only the filter id is bound here; table names and the location type were
                // formatted into the text above.
                command.Parameters.Add(GetDbParameter("@filterLocationId", System.Data.SqlDbType.Int, filterLocationId));

                var retList = new List<DashboardStatusDisplay>();
                using (var reader = command.ExecuteReader())
                {
                    // Column 6 becomes a flag that the device's own tool has at least one hiding
                    // status, 0 fills the devices-with-issued slot used by the work location list,
                    // and column 8 only drives the ORDER BY.
                    while (reader.Read())
                    {
                        //Locations Table Order
                        //loc.ID AS locID 0
                        //loc.Name 1
                        //loc.LocationType 2

                        //Order of selects in request
                        //issuedQuery.issuedCount as issuedCount 3
                        //issuedEmp.employeesWithIssuedCount 4
                        //IFNULL(alertsToolCount.alertCount, 0) as toolAlerts 5
                        //IFNULL(devManagedOutCnt.deviceManagedOutCount, 0) as deviceManagedOut 6
                        //outofBoxQuery.issuedCount as outOfBoxCount 7
                        //IFNULL(deviceAlertCount.alertCount, 0) as deviceAlerts 8

                        retList.Add(new DashboardStatusDisplay(Convert.ToInt32(reader[0]),
                            Convert.ToString(reader[1]),
                            Convert.ToInt32(reader[3]),
                            Convert.ToInt32(reader[4]),
                            Convert.ToInt32(reader[5]),
                            Convert.ToInt32(reader[6]) > 0,
                            Convert.ToInt32(reader[7]),
                            0,
                            HotLinkTargetTypes.LocationsTab));
                    }
                }

                return retList;
            }

        }

        /// <summary>
        /// Returns one row per active WorkLocation-type location under filterLocationId, ordered by
        /// tool alerts, issued count and out-of-box count, all descending. All counts come from the
        /// system-wide tables and match only on the issued row's current LocationID; devices are
        /// counted as distinct DeviceLocationId values among those rows, e.g. two tools from device
        /// 7 and one from device 8 give 2.
        /// </summary>
        public List<DashboardStatusDisplay> GetWorkLocationStatusList(int filterLocationId)
        {
            // As in the device list, the counting subqueries group over every location so their
            // values are never NULL, while the alert subquery uses INNER JOINs and relies on
            // IFNULL for locations without alerts.
            using (DbCommand command = GetDbCommand
            (string.Format(@"
 SELECT
  loc.ID AS locID
 ,loc.Name
 ,issuedQuery.issuedCount as issuedCount
 ,issuedEmp.employeesWithIssuedCount
 ,IFNULL(alertsToolCount.alertCount, 0) as toolAlerts
 ,outofBoxQuery.issuedCount as outOfBoxCount
 ,issuedDev.devicesWithIssuedCount as issuedFromDevCount
FROM Locations loc
INNER JOIN LocationsClosure tree ON loc.ID = tree.Descendant
LEFT JOIN
(
SELECT
  loc.ID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Locations loc
LEFT JOIN {0} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedQuery ON issuedQuery.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Locations loc
LEFT JOIN {1} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS outofBoxQuery ON outofBoxQuery.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,COUNT(DISTINCT fi.EmployeeID) AS employeesWithIssuedCount
FROM Locations loc
LEFT JOIN {2} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedEmp ON issuedEmp.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,COUNT(DISTINCT fi.DeviceLocationId) AS devicesWithIssuedCount
FROM Locations loc
LEFT JOIN {3} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedDev ON issuedDev.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
  ,COUNT(ts.StatusID) AS alertCount
FROM Locations loc 
INNER JOIN {4} fi ON fi.LocationID = loc.ID
INNER JOIN ToolStatus ts ON ts.ToolID = fi.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
fi.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY loc.ID
) AS alertsToolCount ON alertsToolCount.ID = loc.ID

WHERE loc.LocationType = {5} AND loc.Deactivated = 0 AND tree.Ancestor = @filterLocationId
ORDER BY toolAlerts DESC, issuedCount DESC, outOfBoxCount DESC
", ISSUED_SYSTEM_TEMP_TABLE_NAME, OUTOFBOX_SYSTEM_TEMP_TABLE_NAME, ISSUED_SYSTEM_TEMP_TABLE_NAME, ISSUED_SYSTEM_TEMP_TABLE_NAME, ISSUED_SYSTEM_TEMP_TABLE_NAME, (int)LocationTypes.WorkLocation), mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@filterLocationId", System.Data.SqlDbType.Int, filterLocationId));

                var retList = new List<DashboardStatusDisplay>();
                using (var reader = command.ExecuteReader())
                {
                    // The managed-out flag is passed as false for every work location, and column
                    // 6 supplies the devices-with-issued count.
                    while (reader.Read())
                    {
                        //Locations Table Order
                        //loc.ID AS locID 0
                        //loc.Name 1

                        //Order of selects in request
                        //issuedQuery.issuedCount as issuedCount 2
                        //issuedEmp.employeesWithIssuedCount 3
                        //IFNULL(alertsToolCount.alertCount, 0) as toolAlerts 4
                        //outofBoxQuery.issuedCount as outOfBoxCount 5
                        //issuedDev.devicesWithIssuedCount as issuedFromDevCount 6

                        retList.Add(new DashboardStatusDisplay(Convert.ToInt32(reader[0]),
                            Convert.ToString(reader[1]),
                            Convert.ToInt32(reader[2]),
                            Convert.ToInt32(reader[3]),
                            Convert.ToInt32(reader[4]),
                            false,
                            Convert.ToInt32(reader[5]),
                            Convert.ToInt32(reader[6]),
                            HotLinkTargetTypes.LocationsTab));
                    }
                }

                return retList;
            }
        }
        #endregion
    }
}
