/*
 * Builds the event-log entries that describe how a device record changed, comparing the incoming
 * values with the stored ones field by field. The caller passes the parent location id, and each
 * entry carries it. The caller also supplies the actor and timestamp through LogInfo. The list it
 * returns holds one entry per detected change and is empty when nothing differs.
 */
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class DeviceChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfDevice update, WcfDevice old, LogInfo info, int parentLocationId)
        {
            var logs = new List<WcfEventLog>();
            // A missing stored row means the device is new. Only the "added" entry is logged
            // first. Comparison then runs against a default WcfDevice, so every field whose value
            // differs from its default also gets its own change entry.
            if (old == null)
            {
                logs.Add(LocationLogBuilder.DeviceAdded(info.LogTime, info.EmployeeId, update.InventoryLocationId, update.SerialNumber, parentLocationId));
                old = new WcfDevice();
            }
            if (update.SoftwareVersion != old.SoftwareVersion)
                logs.Add(LocationLogBuilder.DeviceSoftwareVersionChanged(info.LogTime, update.InventoryLocationId, old.SoftwareVersion, update.SoftwareVersion, parentLocationId));
            if (update.DetectionTolerance != old.DetectionTolerance)
                logs.Add(DeviceLogBuilder.DefaultToleranceChanged(info.LogTime, info.EmployeeId, update.InventoryLocationId, parentLocationId, old.DetectionTolerance.ToString(), update.DetectionTolerance.ToString()));
            // For PcInfo, OsVersion and HwInfo, a null in the update never produces an entry, so a
            // value being cleared goes unrecorded. Unlike the tolerance entry, the
            // software-version, PC, OS and hardware entries do not take the acting employee id.
            if (update.PcInfo != null && update.PcInfo != old.PcInfo)
                logs.Add(DeviceLogBuilder.PcInfoChanged(info.LogTime, update.InventoryLocationId, parentLocationId, old.PcInfo, update.PcInfo));
            if (update.OsVersion != null && update.OsVersion != old.OsVersion)
                logs.Add(DeviceLogBuilder.OsVersionChanged(info.LogTime, update.InventoryLocationId, parentLocationId, old.OsVersion, update.OsVersion));
            if (update.HwInfo != null && update.HwInfo != old.HwInfo)
                logs.Add(DeviceLogBuilder.HwInfoChanged(info.LogTime, update.InventoryLocationId, parentLocationId, old.HwInfo, update.HwInfo));
            return logs;
        }
    }
}
