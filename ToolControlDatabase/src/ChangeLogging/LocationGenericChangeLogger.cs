/*
 * Logs which generic-location type flags were switched on and which were switched off, giving one
 * entry per flag. The helper is called twice with the new and old flag sets in opposite orders.
 * The first call yields the "added" entries and the second the "deactivated" entries.
 */
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class LocationGenericChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfLocationGeneric update, WcfLocationGeneric old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // A missing stored record counts as 0, a flag value with no bits set, so every active
            // flag in the update is logged as added.
            var oldTypes = old?.Types ?? 0;
            LocationGenericTypesHelper.DoForAllActiveTypes(LocationGenericTypesHelper.TypesNotIn(update.Types, oldTypes), typeFlag =>
            {
                logs.Add(LocationGenericLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, typeFlag.ToString()));
            });
            LocationGenericTypesHelper.DoForAllActiveTypes(LocationGenericTypesHelper.TypesNotIn(oldTypes, update.Types), typeFlag =>
            {
                logs.Add(LocationGenericLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, typeFlag.ToString()));
            });
            return logs;
        }
    }
}
