/*
 * Returns at most one entry, a master-tool change, when the new and old master tool ids differ,
 * and an empty list otherwise.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class ToolInstanceMasterToolUpdaterChangeLogger
    {
        public static List<WcfEventLog> LogChanges(int toolId, int newMasterToolId, int oldMasterToolId,
            int deviceLocationId, int parentLocationId, LogInfo logInfo)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();
            if (newMasterToolId != oldMasterToolId)
            {
                // The timestamp is the current UTC time rather than logInfo's log time.
                // deviceLocationId goes in the slot that ToolChangeLogger fills with the tool's
                // home location.
                logs.Add(ToolLogBuilder.MasterToolChanged(DateTime.UtcNow, logInfo.EmployeeId, toolId,
                    deviceLocationId, oldMasterToolId, newMasterToolId, parentLocationId));
            }

            return logs;
        }
    }
}
