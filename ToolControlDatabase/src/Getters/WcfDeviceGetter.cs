using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads devices (tool boxes and cribs), keyed by serial number. Each device has its own
    /// inventory location and is itself a tool (ToolID) of its parent location.
    /// </summary>
    public class WcfDeviceGetter : AbstractGetter<WcfDevice, string>
    {
        public override string Table { get; } = "Devices";

        protected override string LocalAlias { get; } = "dev";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "SerialNumber", "SoftwareVersion", "LastConnect", "InventoryLocationID", "ToolID", "DetectionTolerance", "PcInfo", "OsVersion", "HwInfo"
        };

        public WcfDeviceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_SerialNumber";

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(string key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".SerialNumber = @serialNumber", DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, key ?? string.Empty))
            };
        }

        /// <summary>
        /// The device whose inventory location this is, or null.
        /// </summary>
        public WcfDevice GetByInventoryLocationId(int locationId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.InventoryLocationID = @locationId" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) }).FirstOrDefault();
        }

        /// <summary>
        /// The device that is this tool, or null.
        /// </summary>
        public WcfDevice GetByToolId(int toolId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ToolID = @toolId" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) }).FirstOrDefault();
        }

        /// <summary>
        /// On a device database: the device itself (its serial number is a device parameter);
        /// null when it is not stored.
        /// </summary>
        public WcfDevice GetForCurrentDevice()
        {
            string serialNumber = new DeviceParametersDb(mDbConnection).GetDeviceParameters().SerialNumber;
            return string.IsNullOrEmpty(serialNumber) ? null : GetByPrimaryKey(serialNumber);
        }

        public override WcfDevice ExtractFromDataReader(DbDataReader dr)
        {
            string serialNumber = ReadString(dr, "SerialNumber");
            if (serialNumber == null)
                return null;
            return new WcfDevice
            {
                SerialNumber = serialNumber.Trim(),
                SoftwareVersion = ReadString(dr, "SoftwareVersion"),
                LastConnect = ReadNullableDateTime(dr, "LastConnect"),
                InventoryLocationId = ReadInt(dr, "InventoryLocationID"),
                ToolId = ReadNullableInt(dr, "ToolID"),
                DetectionTolerance = ReadInt(dr, "DetectionTolerance"),
                PcInfo = ReadString(dr, "PcInfo"),
                OsVersion = ReadString(dr, "OsVersion"),
                HwInfo = ReadString(dr, "HwInfo")
            };
        }
    }
}
