using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ToolQuantityMonitors (stock levels of a master tool at a location, keyed
    /// by location and master tool).
    /// </summary>
    public class ToolQuantityMonitorsDb
    {
        private readonly DbConnection mDbConnection;

        public ToolQuantityMonitorsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolQuantityMonitor monitor)
        {
            InsertRow(mDbConnection, "ToolQuantityMonitors",
                V("LocationID", SqlDbType.Int, monitor.LocationID),
                V("MasterToolID", SqlDbType.Int, monitor.MasterToolID),
                V("Minimum", SqlDbType.Decimal, monitor.Minimum),
                V("Maximum", SqlDbType.Decimal, monitor.Maximum),
                V("ReorderPoint", SqlDbType.Decimal, monitor.ReorderPoint),
                V("ReorderQuantity", SqlDbType.Decimal, monitor.ReorderQuantity));
        }

        public void Update(WcfToolQuantityMonitor monitor)
        {
            Execute(mDbConnection,
                @"UPDATE ToolQuantityMonitors SET Minimum = @minimum, Maximum = @maximum, ReorderPoint = @reorderPoint, ReorderQuantity = @reorderQuantity
                  WHERE LocationID = @locationId AND MasterToolID = @masterToolId",
                V("@minimum", SqlDbType.Decimal, monitor.Minimum),
                V("@maximum", SqlDbType.Decimal, monitor.Maximum),
                V("@reorderPoint", SqlDbType.Decimal, monitor.ReorderPoint),
                V("@reorderQuantity", SqlDbType.Decimal, monitor.ReorderQuantity),
                V("@locationId", SqlDbType.Int, monitor.LocationID),
                V("@masterToolId", SqlDbType.Int, monitor.MasterToolID));
        }

        public void Delete(WcfToolQuantityMonitor monitor)
        {
            DbRowHelper.Delete(mDbConnection, "ToolQuantityMonitors",
                V("LocationID", SqlDbType.Int, monitor.LocationID), V("MasterToolID", SqlDbType.Int, monitor.MasterToolID));
        }

        /// <summary>
        /// The monitor of the master tool at the location, or null.
        /// </summary>
        public WcfToolQuantityMonitor GetByIds(int locationId, int masterToolId)
        {
            return Read("qm.LocationID = @locationId AND qm.MasterToolID = @masterToolId",
                V("@locationId", SqlDbType.Int, locationId), V("@masterToolId", SqlDbType.Int, masterToolId)).FirstOrDefault();
        }

        /// <summary>
        /// The monitors at the location and below it, optionally of one master tool only, with
        /// the location path, part number, description and unit filled in for display.
        /// </summary>
        public List<WcfToolQuantityMonitor> GetListOfAllForLocation(int locationId, int? masterToolId = null)
        {
            var monitors = Read("qm.LocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)" +
                    (masterToolId == null ? string.Empty : " AND qm.MasterToolID = @masterToolId"),
                V("@locationId", SqlDbType.Int, locationId), V("@masterToolId", SqlDbType.Int, masterToolId));
            var treeDb = new LocationTreeDb(mDbConnection);
            var paths = new Dictionary<int, string>();
            foreach (WcfToolQuantityMonitor monitor in monitors)
            {
                if (!paths.TryGetValue(monitor.LocationID, out string path))
                {
                    path = treeDb.GetLocationPath(monitor.LocationID);
                    paths[monitor.LocationID] = path;
                }
                monitor.LocationPath = path;
            }
            return monitors;
        }

        private List<WcfToolQuantityMonitor> Read(string filter, params DbValue[] parameters)
        {
            var unitGetter = new WcfUnitGetter(mDbConnection);
            var units = new Dictionary<int, string>();
            var rows = ReadRows(mDbConnection,
                @"SELECT qm.LocationID, qm.MasterToolID, qm.Minimum, qm.Maximum, qm.ReorderPoint, qm.ReorderQuantity,
                         mt.PartNumber, mt.Description, mt.IssueUnit
                  FROM ToolQuantityMonitors AS qm LEFT JOIN MasterTools AS mt ON mt.ID = qm.MasterToolID
                  WHERE " + filter + " ORDER BY qm.LocationID, mt.PartNumber",
                r => (monitor: new WcfToolQuantityMonitor
                {
                    LocationID = Convert.ToInt32(r["LocationID"]),
                    MasterToolID = Convert.ToInt32(r["MasterToolID"]),
                    Minimum = NullableDecimal(r, "Minimum"),
                    Maximum = NullableDecimal(r, "Maximum"),
                    ReorderPoint = NullableDecimal(r, "ReorderPoint"),
                    ReorderQuantity = NullableDecimal(r, "ReorderQuantity"),
                    PartNumber = DbRowHelper.String(r, "PartNumber"),
                    Description = DbRowHelper.String(r, "Description")
                }, unitId: NullableInt(r, "IssueUnit")),
                parameters);
            foreach (var row in rows.Where(r => r.unitId != null))
            {
                if (!units.TryGetValue(row.unitId.Value, out string unit))
                {
                    unit = unitGetter.GetByPrimaryKey(row.unitId.Value)?.DisplayName;
                    units[row.unitId.Value] = unit;
                }
                row.monitor.Units = unit;
            }
            return rows.Select(r => r.monitor).ToList();
        }
    }
}
