/*
 * Reads and writes statuses on a device's own tool record directly against the database.
 * UpdateDeviceStatusState checks the current state with HasStatus and writes a single add or clear
 * only when that state differs from the wanted one. Change writes a batch of clears and adds as
 * one tool-change update. Both write paths go through ToolChangeLocalUpdater. HasStatus and
 * IsDeviceStatusAlerted each open a connection of their own for one query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolStatus
{
    public static class DeviceStatusHelper
    {
        /// <summary>
        /// Returns true only when a write was made. The final WcfToolStatusUpdate flag is
        /// statusExists, so it means clear when true and add when false, matching Change. Example:
        /// if the status is wanted but absent, it passes false and the status is added. If it is
        /// present but unwanted, it passes true and the status is cleared.
        /// </summary>
        public static bool UpdateDeviceStatusState(bool currentStateShouldHaveStatus, ToolStatuses statusType,
                                                   IDisplayManagerInfo info,
                                                   int deviceToolId, bool logCurrentEmployee, bool saveEventLogs = true)
        {
            var statusExists = HasStatus(info, deviceToolId, statusType);

            if (currentStateShouldHaveStatus != statusExists)
            {
                // With logCurrentEmployee false, -1 stands for no employee. The status update then
                // carries a null employee, and the event info holds only the device location
                // instead of the full current event info.
                var employeeId = logCurrentEmployee ? info.CurrentEmployee.Id : -1;
                var eventInfo = logCurrentEmployee
                    ? info.EventInfo
                    : new EventLogInfo { DeviceLocationId = info.EventInfo.DeviceLocationId };
                new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>
                {
                    new WcfToolChangeUpdate(deviceToolId, null, null, new[]
                    {
                        new WcfToolStatusUpdate(
                            new WcfToolStatus
                            {
                                DateApplied = DateTime.UtcNow,
                                ToolID = deviceToolId,
                                StatusID = (int)statusType
                            },
                            employeeId != -1 ? (int?)employeeId : null, StatusLogReasons.Normal,
                            statusExists)
                    })
                }, eventInfo, info.UserDefinedFieldCache).Execute(employeeId, info.EventManager, info.DbConnectionString, saveEventLogs);
                return true;
            }

            return false;
        }

        public static void Change(IDisplayManagerInfo info, int deviceLocationId, int? deviceToolId, List<ToolStatuses> statusTypesToClear = null, List<ToolStatuses> statusTypesToAdd = null)
        {
            // A null tool id writes nothing.
            if (deviceToolId != null)
            {
                IEnumerable<WcfToolStatusUpdate> statusClearUpdates = statusTypesToClear?.Select(st => new WcfToolStatusUpdate(
                                                                                                     new WcfToolStatus
                                                                                                     {
                                                                                                         DateApplied = DateTime.UtcNow,
                                                                                                         ToolID = deviceToolId.Value,
                                                                                                         StatusID = (int)st
                                                                                                     }, null, StatusLogReasons.Normal, true));
                // Null lists become empty sequences so the Concat below works. If both lists are
                // null, an update with an empty status array is still executed.
                statusClearUpdates = statusClearUpdates ?? new List<WcfToolStatusUpdate>();

                IEnumerable<WcfToolStatusUpdate> statusAddUpdates = statusTypesToAdd?.Select(st => new WcfToolStatusUpdate(
                                                                                                 new WcfToolStatus
                                                                                                 {
                                                                                                     DateApplied = DateTime.UtcNow,
                                                                                                     ToolID = deviceToolId.Value,
                                                                                                     StatusID = (int)st
                                                                                                 }, null, StatusLogReasons.Normal, false));
                statusAddUpdates = statusAddUpdates ?? new List<WcfToolStatusUpdate>();

                // Clears come before adds in the saved array. A status present in both lists
                // appears twice, first as a clear and then as an add.
                var allStatusUpdatesToSave = statusClearUpdates.Concat(statusAddUpdates);

                new ToolChangeLocalUpdater(
                    new List<WcfToolChangeUpdate>
                    {
                        new WcfToolChangeUpdate(deviceToolId.Value, null, null, allStatusUpdatesToSave.ToArray())
                    }, deviceLocationId, info.UserDefinedFieldCache).Execute(-1, info.EventManager, info.DbConnectionString);
            }
        }

        public static bool HasStatus(IDisplayManagerInfo info, int deviceToolId, ToolStatuses status)
        {
            // Each call opens and disposes its own connection. UpdateDeviceStatusState therefore
            // makes one read here before any write.
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var statuses = new WcfToolStatusGetter(conn);
                // Any stored record for this tool and status id counts as present.
                return statuses.GetByToolIdAndStatusId(deviceToolId, (int)status) != null;
            }
        }

        public static bool IsDeviceStatusAlerted(IDisplayManagerInfo info, int deviceToolId)
        {
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var statuses = new WcfToolStatusGetter(conn);
                // True when the tool has at least one status returned by the alerted filter.
                return statuses.FilterByAlertedStatusAndToolId(deviceToolId).Count > 0;
            }
        }
    }
}
