/*
 * Keeps each tool's MaintenancePending and MaintenanceOverdue statuses in line with its
 * maintenance records. A full pass runs at construction, on a date-changed event and on a master
 * maintenance update; a per-tool pass runs on a background thread when a single tool's maintenance
 * changes. Both passes read the database, work out which statuses must be set or cleared, and
 * close the connection. They then hand the changes to ToolChangeLocalUpdater together with the
 * event manager. Maintenance lookups use local time, while every status is stamped with UTC time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Timers;

using Common;

using ToolControlSystem;
using ToolControlSystem.Enums;
using static ToolControlSystem.Events;
using ToolControlSystem.Wcf;

using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Employees;

using ToolControlDatabase;
using ToolControlDatabase.Update;

using ToolControlHardware;
using System.Windows.Threading;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Events;

namespace ToolControlDevice
{
    public class MaintenanceMonitor
    {
        private readonly IDeviceInfo mInfo;

        public MaintenanceMonitor(IDeviceInfo info)
        {
            mInfo = info;

            // The first full pass runs before the subscriptions, so statuses are corrected once
            // even if no event ever arrives.
            UpdateAllMaintenanceStatusChanges();


            mInfo.EventManager.GetEvent<DateChangedEvent>().Subscribe(OnDateChangedEvent);
            // Only the per-tool handler is subscribed on a background thread; the other two use
            // the event's default thread option.
            mInfo.EventManager.GetEvent<ToolMaintenanceUpdateEvent>().Subscribe(UpdateMaintenanceStatusForSingleTool, ThreadOption.BackgroundThread);
            mInfo.EventManager.GetEvent<MasterMaintenanceUpdateEvent>().Subscribe(OnMasterMaintenanceChangedEvent);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<MasterMaintenanceUpdateEvent>().Unsubscribe(OnMasterMaintenanceChangedEvent);
            mInfo.EventManager.GetEvent<ToolMaintenanceUpdateEvent>().Unsubscribe(UpdateMaintenanceStatusForSingleTool);
            mInfo.EventManager.GetEvent<DateChangedEvent>().Unsubscribe(OnDateChangedEvent);
        }




        private void OnDateChangedEvent(object data)
        {
            UpdateAllMaintenanceStatusChanges();
        }

        /// <summary>
        /// The list of master tool IDs is not used; any master maintenance change triggers a full
        /// pass over all tools.
        /// </summary>
        private void OnMasterMaintenanceChangedEvent(List<int> masterToolIds)
        {
            UpdateAllMaintenanceStatusChanges();
        }

        /// <summary>
        /// For each of the two status types, compares the set of tools whose maintenance needs the
        /// status against the set that currently has it. It queues a set or a clear for every
        /// difference.
        /// </summary>
        private void UpdateAllMaintenanceStatusChanges()
        {
            Log.Write("Updating Maintenance Status");

            List<WcfToolStatusUpdate> statusUpdates = new List<WcfToolStatusUpdate>();

            // Using break over information from this site
            // http://msdn.microsoft.com/en-us/library/system.datetime.touniversaltime.aspx
            //
            // The return value of the ToUniversalTime method is determined by the Kind property of dateTime, as the following table shows. 
            //  dateTime.Kind Property                          Return value 
            //  DateTimeKind.Utc                                Unchanged dateTime 
            //  DateTimeKind.Local or DateTimeKind.Unspecified  All other times are converted to UTC 
            // 
            // Since all the various components may not be in time sync as exactly where the "break over" time is, do using
            // both local and UTC to do the checks.
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                DateTime localTime = DateTime.Now;
                DateTime utcTime = DateTime.UtcNow;

                var toolMaintenanceUpdate = new ToolMaintenanceDb(connection);
                ToolStatusDb toolStatusUpdater = new ToolStatusDb(connection);

                // Warning Status
                List<int> toolIdsWithActiveWarningMaintenance = toolMaintenanceUpdate.GetListOfWarningMaintenances(localTime).Select(tm => tm.ToolId).Distinct().ToList();
                // Example: warning maintenance exists for tools 4 and 7, and tools 7 and 9 already
                // carry MaintenancePending. The loops below queue a set for 4 and a clear for 9
                // and leave 7 alone. Except also drops duplicate IDs.
                List<int> toolIdsWithExistingWarningStatus = toolStatusUpdater.GetListOfAllForStatusType(ToolStatuses.MaintenancePending).Select(ts => ts.ToolID).ToList();

                // Set any warning statuses we need
                foreach (int newToolId in toolIdsWithActiveWarningMaintenance.Except(toolIdsWithExistingWarningStatus))
                {
                    statusUpdates.Add(CreateToolStatusUpdate(newToolId, ToolStatuses.MaintenancePending, false, utcTime));
                }

                // Clear any warning statuses we no longer need
                foreach (int existingToolId in toolIdsWithExistingWarningStatus.Except(toolIdsWithActiveWarningMaintenance))
                {
                    statusUpdates.Add(CreateToolStatusUpdate(existingToolId, ToolStatuses.MaintenancePending, true, utcTime));
                }


                // Overdue Status
                List<int> toolIdsWithOverdueMaintenance = toolMaintenanceUpdate.GetListOfOverdueMaintenances(localTime).Select(tm => tm.ToolId).Distinct().ToList();
                // Overdue is handled independently of the warning status, so one tool can be
                // queued for changes to both.
                List<int> toolIdsWithExistingOverdueStatus = toolStatusUpdater.GetListOfAllForStatusType(ToolStatuses.MaintenanceOverdue).Select(ts => ts.ToolID).ToList();

                // Set any Overdue statuses we need
                foreach (int newToolId in toolIdsWithOverdueMaintenance.Except(toolIdsWithExistingOverdueStatus))
                {
                    statusUpdates.Add(CreateToolStatusUpdate(newToolId, ToolStatuses.MaintenanceOverdue, false, utcTime));
                }

                // Clear any Overdue statuses we no longer need
                foreach (int existingToolId in toolIdsWithExistingOverdueStatus.Except(toolIdsWithOverdueMaintenance))
                {
                    statusUpdates.Add(CreateToolStatusUpdate(existingToolId, ToolStatuses.MaintenanceOverdue, true, utcTime));
                }
            }

            // When the database already matches, no updates are queued and no update call is made.
            if (statusUpdates.Count > 0)
            {
                List<WcfToolChangeUpdate> wcfToolChanges = new List<WcfToolChangeUpdate>();

                // Grouping by tool ID gives one change record per tool. For example, tool 4
                // gaining both MaintenancePending and MaintenanceOverdue becomes one record
                // carrying two status updates. Only statuses are filled in; the tool, issued-tool
                // and maintenance parts stay null.
                foreach (var updatesForTool in statusUpdates.GroupBy(su => su.ToolStatus.ToolID))
                {
                    wcfToolChanges.Add(new WcfToolChangeUpdate(
                        id: updatesForTool.Key,
                        tool: null,
                        issuedTool: null,
                        toolStatuses: updatesForTool.ToArray(),
                        toolMaintenances: null));
                }

                ToolChangeLocalUpdater localUpdater = new ToolChangeLocalUpdater(wcfToolChanges, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache);
                // Runs after the using block has closed the read connection; the updater is given
                // the connection string instead.
                localUpdater.Execute(-1, mInfo.EventManager, mInfo.DbConnectionString, true);
            }
        }

        /// <summary>
        /// Makes the same decision as the full pass, but for one tool. It loads only that tool's
        /// statuses, yet still fetches the whole warning and overdue maintenance lists and filters
        /// them by ID.
        /// </summary>
        private void UpdateMaintenanceStatusForSingleTool(int toolId)
        {
            List<WcfToolStatusUpdate> statusUpdates = new List<WcfToolStatusUpdate>();

            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                DateTime localTime = DateTime.Now;
                DateTime utcTime = DateTime.UtcNow;

                ToolMaintenanceDb toolMaintenanceUpdate = new ToolMaintenanceDb(connection);

                var toolStatusEntries = new ToolStatusDb(connection).GetListOfAllForToolId(toolId);

                bool hasWarningStatus = toolStatusEntries.Any(s => s.StatusID == (int)ToolStatuses.MaintenancePending);
                bool needsWarningStatus = toolMaintenanceUpdate.GetListOfWarningMaintenances(localTime)
                    .Any(tm => tm.ToolId == toolId);

                // A mismatch means one change is needed, and hasWarningStatus doubles as the
                // clearing flag. Having the status without needing it clears it; needing it
                // without having it sets it.
                if (hasWarningStatus != needsWarningStatus)
                {
                    statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenancePending, hasWarningStatus, utcTime));
                }

                bool hasOverdueStatus = toolStatusEntries.Any(s => s.StatusID == (int)ToolStatuses.MaintenanceOverdue);
                bool needsOverdueStatus = toolMaintenanceUpdate.GetListOfOverdueMaintenances(localTime)
                    .Any(tm => tm.ToolId == toolId);

                if (hasOverdueStatus != needsOverdueStatus)
                {
                    statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenanceOverdue, hasOverdueStatus, utcTime));
                }
            }

            if (statusUpdates.Count > 0)
            {
                List<WcfToolChangeUpdate> wcfToolChanges = new List<WcfToolChangeUpdate>
                {
                    new WcfToolChangeUpdate(
                        id: toolId,
                        tool: null,
                        issuedTool: null,
                        toolStatuses: statusUpdates.ToArray(),
                        toolMaintenances: null)
                };

                ToolChangeLocalUpdater localUpdater = new ToolChangeLocalUpdater(wcfToolChanges, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache);
                localUpdater.Execute(-1, mInfo.EventManager, mInfo.DbConnectionString, true);
            }
        }

        /// <summary>
        /// Builds one status change stamped with the given UTC time and no employee. An isClearing
        /// of false sets the status; true clears it.
        /// </summary>
        private WcfToolStatusUpdate CreateToolStatusUpdate(int toolId, ToolStatuses statusType, bool isClearing, DateTime timeUTC)
        {
            return new WcfToolStatusUpdate(
                toolStatus: new WcfToolStatus()
                {
                    ToolID = toolId,
                    DateApplied = timeUTC,
                    StatusID = (int)statusType
                },
                employeeId: null,
                clearing: isClearing);
        }
    }
}
