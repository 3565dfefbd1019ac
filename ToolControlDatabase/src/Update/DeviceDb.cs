using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Devices, keyed by serial number.
    /// </summary>
    public class DeviceDb : IDbUpdater<WcfDevice>, IDbUpdaterBulk<WcfDevice>
    {
        private readonly DbConnection mDbConnection;

        public DeviceDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfDevice device)
        {
            var values = new List<DbValue> { V("SerialNumber", SqlDbType.Char, device.SerialNumber) };
            values.AddRange(Values(device));
            InsertRow(mDbConnection, "Devices", values.ToArray());
        }

        public void Add(List<WcfDevice> devices)
        {
            devices.ForEach(Add);
        }

        public void Update(WcfDevice device)
        {
            DbRowHelper.Update(mDbConnection, "Devices", V("SerialNumber", SqlDbType.Char, device.SerialNumber), Values(device));
        }

        /// <summary>
        /// The device with the serial number, or null.
        /// </summary>
        public WcfDevice GetById(string serialNumber)
        {
            return new WcfDeviceGetter(mDbConnection).GetByPrimaryKey(serialNumber);
        }

        /// <summary>
        /// The device whose inventory location this is, or null.
        /// </summary>
        public WcfDevice GetByLocationId(int locationId)
        {
            return new WcfDeviceGetter(mDbConnection).GetByInventoryLocationId(locationId);
        }

        /// <summary>
        /// On a device database: the device itself, or null.
        /// </summary>
        public WcfDevice GetForCurrentDevice()
        {
            return new WcfDeviceGetter(mDbConnection).GetForCurrentDevice();
        }

        /// <summary>
        /// The number of active devices at the location or below it that are online and offline
        /// (Item1, Item2). A device is offline while its tool carries the DeviceOffline status.
        /// </summary>
        public Tuple<int, int> GetDevicesOnlineOffline(int locationId)
        {
            List<bool> offline = ReadColumn(mDbConnection,
                @"SELECT CASE WHEN EXISTS (SELECT 1 FROM ToolStatus AS ts WHERE ts.ToolID = d.ToolID AND ts.StatusID = @offline) THEN 1 ELSE 0 END
                  FROM Devices AS d
                    INNER JOIN Locations AS l ON l.ID = d.InventoryLocationID
                  WHERE l.Deactivated = 0
                    AND d.InventoryLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)",
                o => Convert.ToInt32(o) == 1,
                V("@offline", SqlDbType.Int, (int)ToolStatuses.DeviceOffline),
                V("@locationId", SqlDbType.Int, locationId));
            int offlineCount = offline.FindAll(o => o).Count;
            return Tuple.Create(offline.Count - offlineCount, offlineCount);
        }

        private static DbValue[] Values(WcfDevice device)
        {
            return new[]
            {
                V("SoftwareVersion", SqlDbType.NVarChar, device.SoftwareVersion ?? string.Empty),
                V("LastConnect", SqlDbType.DateTime, device.LastConnect),
                V("InventoryLocationID", SqlDbType.Int, device.InventoryLocationId),
                V("ToolID", SqlDbType.Int, device.ToolId),
                V("DetectionTolerance", SqlDbType.Int, device.DetectionTolerance),
                V("PcInfo", SqlDbType.NVarChar, device.PcInfo),
                V("OsVersion", SqlDbType.NVarChar, device.OsVersion),
                V("HwInfo", SqlDbType.NVarChar, device.HwInfo)
            };
        }
    }
}
