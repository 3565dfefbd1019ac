/*
 * Compares one tool maintenance record with its previous version. It returns one entry for each
 * changed field among cycles, due date, last maintenance date, issue count and use count, each
 * tagged with the maintenance type's id and text.
 */
using System.Collections.Generic;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class ToolMaintenanceChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfToolMaintenance update, WcfToolMaintenance old, int toolHomeLocationId, int toolHomeParentId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // The type is resolved in two steps: master maintenance id, then its
            // MaintenanceTypeId, then the type. The lookup runs even when no field changed, and
            // both records must exist, since their members are read without a null check.
            var maintenace = new WcfMaintenanceTypeGetter(info.DbConnection).GetByPrimaryKey(new MasterMaintenanceDb(info.DbConnection, true).GetById(update.MasterMaintenanceId).MaintenanceTypeId);
            if (update.Cycles != old.Cycles)
            {
                // Count fields are logged as strings of their old and new values; the date fields
                // below pass the values themselves.
                logs.Add(ToolMaintenancesLogBuilder.ToolCyclesChanged(info.LogTime, info.EmployeeId, update.ToolId, toolHomeLocationId, toolHomeParentId,
                    maintenace.Id, maintenace.CustomText.ToString(), old.Cycles.ToString(), update.Cycles.ToString()));
            }
            if (update.DueDate != old.DueDate)
            {
                logs.Add(ToolMaintenancesLogBuilder.ToolDateDueChanged(info.LogTime, info.EmployeeId, update.ToolId, toolHomeLocationId, toolHomeParentId, maintenace.Id,
                    maintenace.CustomText.ToString(), old.DueDate, update.DueDate));
            }
            if (update.DateLastMaintenance != old.DateLastMaintenance)
            {
                logs.Add(ToolMaintenancesLogBuilder.ToolDateLastMaintenanceChanged(info.LogTime, info.EmployeeId, update.ToolId, toolHomeLocationId, toolHomeParentId,
                    maintenace.Id, maintenace.CustomText.ToString(), old.DateLastMaintenance, update.DateLastMaintenance));
            }
            if (update.Issues != old.Issues)
            {
                // A change in the issue count is logged through ToolTimesIssuedsChanged.
                logs.Add(ToolMaintenancesLogBuilder.ToolTimesIssuedsChanged(info.LogTime, info.EmployeeId, update.ToolId, toolHomeLocationId,
                    toolHomeParentId, maintenace.Id, maintenace.CustomText.ToString(), old.Issues.ToString(), update.Issues.ToString()));
            }
            if (update.Uses != old.Uses)
            {
                logs.Add(ToolMaintenancesLogBuilder.ToolUsesChanged(info.LogTime, info.EmployeeId, update.ToolId, toolHomeLocationId, toolHomeParentId,
                    maintenace.Id, maintenace.CustomText.ToString(), old.Uses.ToString(), update.Uses.ToString()));
            }
            return logs;
        }
    }
}
