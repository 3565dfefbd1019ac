/*
 * Sets and clears the IssuedPastDue status on issued tools, using a past-due length in minutes
 * held in the service parameters. The length is read from the database at construction and then
 * updated from service-parameter events. Every re-evaluation goes through
 * UpdatePastDueStatusChanges, whether it comes from the constructor, an event or the refresh
 * timer. That method stops the one-shot refresh timer, computes the status changes under a lock,
 * applies them through ToolChangeLocalUpdater and restarts the timer, so a re-check follows two
 * minutes after the latest evaluation. A length of zero turns checking off and clears every
 * existing IssuedPastDue status.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Timers;


using ToolControlGUI;



using System.Linq;
using System.Collections.Generic;

namespace ToolControlDevice
{
    public class PastDueMonitor
    {
        #region DataMembers

        /// <summary>
        /// Serializes evaluations, since the timer callback and the three background-thread event
        /// handlers can all call UpdatePastDueStatusChanges at the same time.
        /// </summary>
        private readonly object mLockObject = new object();

        private readonly IDeviceInfo mInfo;
        /// <summary>
        /// Zero means past-due checking is off.
        /// </summary>
        private int mPastDueMinutes;
        private Timer mRefreshTimer;
        /// <summary>
        /// Two minutes: 2 × 60 × 1000 = 120000 ms.
        /// </summary>
        private const double REFRESH_TIMER_INTERVAL_MSECS = (2 * 60 * 1000);
        #endregion

        #region Constructors

        public PastDueMonitor(IDeviceInfo info)
        {
            mInfo = info;
            mRefreshTimer = new Timer(REFRESH_TIMER_INTERVAL_MSECS);
            // One-shot: the timer is restarted only at the end of each evaluation, so a slow
            // evaluation never overlaps the next tick.
            mRefreshTimer.AutoReset = false;
            mRefreshTimer.Elapsed += OnRefreshTimerElapsed;

            // Loaded before the first evaluation, so the pass at the end of the constructor uses
            // the stored length.
            LoadPastDueTimeParameter();

            // All three subscriptions run on background threads and pass true to keep a strong
            // reference to this subscriber, so the handlers stay registered until Dispose.
            mInfo.EventManager.GetEvent<ToolControlGUI.ServiceParametersUpdateEvent>()
                .Subscribe(OnServiceParametersChangedEvent, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<ToolControlSystem.Events.UserChangedTimeEvent>()
                .Subscribe(OnUserTimeChangedEvent, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<ToolControlGUI.ToolUpdateEvent>()
                .Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread, true);

            // The timer was created but not started; this first evaluation starts it.
            UpdatePastDueStatusChanges();
        }

        public void Dispose()
        {
            // Clearing the field makes the null-conditional timer calls in
            // UpdatePastDueStatusChanges do nothing. An evaluation still in progress therefore
            // cannot restart the timer after disposal.
            if (mRefreshTimer != null)
            {
                mRefreshTimer.Stop();
                mRefreshTimer.Elapsed -= OnRefreshTimerElapsed;
                mRefreshTimer.Dispose();
                mRefreshTimer = null;
            }

            mInfo.EventManager.GetEvent<ToolControlGUI.ServiceParametersUpdateEvent>()
                .Unsubscribe(OnServiceParametersChangedEvent);

            mInfo.EventManager.GetEvent<ToolControlSystem.Events.UserChangedTimeEvent>()
                .Unsubscribe(OnUserTimeChangedEvent);

            mInfo.EventManager.GetEvent<ToolControlGUI.ToolUpdateEvent>()
                .Unsubscribe(OnToolUpdateEvent);
        }


        #endregion

        /// <summary>
        /// Handler for timer, refreshes past due status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            UpdatePastDueStatusChanges();
        }

        /// <summary>
        /// Loads the past due minutes set in the device.
        /// </summary>
        private void LoadPastDueTimeParameter()
        {
            using (var connection = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                mPastDueMinutes = new ToolControlDatabase.Update.ServiceParametersDb(connection)
                    .GetIssuedToolPastDueMinutes();
            }
        }

        /// <summary>
        /// Resets the past due minutes based on new value.
        /// </summary>
        /// <param name="newParams">new service params</param>
        private void OnServiceParametersChangedEvent(ToolControlSystem.Wcf.WcfServiceParameters newParams)
        {
            if (newParams.IssuedToolsPastDueTimeLength.HasValue)
            {
                int newMinutesValue = newParams.IssuedToolsPastDueTimeLength.Value;
                // Re-evaluates only on a real change. An event with no value, or with the same
                // value, leaves the statuses untouched until the next timer pass.
                if (mPastDueMinutes != newMinutesValue)
                {
                    Common.Log.Write(string.Format(
                        "IssuedToolsPastDueTimeLength changed from {0} to {1} minutes, re-evaluating past due status",
                        mPastDueMinutes, newMinutesValue));

                    mPastDueMinutes = newMinutesValue;

                    UpdatePastDueStatusChanges();
                }
            }
        }

        private void OnUserTimeChangedEvent(object ignore)
        {
            // With checking off, a clock change cannot alter anything, so the pass is skipped;
            // timer passes still run the clearing branch.
            if (mPastDueMinutes != 0)
            {
                Common.Log.Write("User time changed event, re-evaluating past due status");
                UpdatePastDueStatusChanges();
            }
        }

        private void OnToolUpdateEvent(object ignore)
        {
            if (mPastDueMinutes != 0) // we're inetrested in Issued tools
            {
                UpdatePastDueStatusChanges();
            }
        }

        /// <summary>
        /// Stops the timer on entry and restarts it on exit, including after an exception, which is
        /// only logged.
        /// </summary>
        private void UpdatePastDueStatusChanges()
        {
            lock (mLockObject)
            {
                mRefreshTimer?.Stop();

                try
                {
                    var statusUpdates = new List<ToolControlSystem.Wcf.WcfToolStatusUpdate>();
                    using (var connection = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        var utcTime = DateTime.UtcNow;

                        if (mPastDueMinutes != 0)
                        {
                            // Example cutoff: with 90 minutes and a current time of 14:00 UTC, the
                            // cutoff is 12:30 UTC. The two issued-tool queries below use it to
                            // pick the tools to set and the tools to clear.
                            var checkTimeUTC = DateTime.UtcNow - TimeSpan.FromMinutes(mPastDueMinutes);

                            var issuedToolDb = new ToolControlDatabase.Update.IssuedToolDb(connection);
                            var toolsNeedingPastDueStatusSet = issuedToolDb.GetListOfIssuedToolsNeedingPastDueStatusSet(checkTimeUTC);
                            foreach (var issuedTool in toolsNeedingPastDueStatusSet)
                            {
                                // Records that set the status carry the employee the tool is
                                // issued to; the clearing records below carry no employee.
                                statusUpdates.Add(new ToolControlSystem.Wcf.WcfToolStatusUpdate(
                                    new ToolControlSystem.Wcf.WcfToolStatus()
                                    {
                                        ToolID = issuedTool.ToolId,
                                        DateApplied = utcTime,
                                        StatusID = (int)ToolControlSystem.Enums.ToolStatuses.IssuedPastDue,
                                        EmployeeID = issuedTool.EmployeeId,
                                    },
                                    employeeId: null,
                                    clearing: false));
                            }

                            var toolsNeedingPastDueStatusCleared = issuedToolDb.GetToolIdsNeedingPastDueStatusCleared(checkTimeUTC);
                            foreach (var toolId in toolsNeedingPastDueStatusCleared)
                            {
                                statusUpdates.Add(new ToolControlSystem.Wcf.WcfToolStatusUpdate(
                                    new ToolControlSystem.Wcf.WcfToolStatus()
                                    {
                                        ToolID = toolId,
                                        DateApplied = utcTime,
                                        StatusID = (int)ToolControlSystem.Enums.ToolStatuses.IssuedPastDue,
                                    },
                                    employeeId: null,
                                    clearing: true));
                            }
                        }
                        else
                        {
                            // Checking is off, so every tool that still holds IssuedPastDue is
                            // queued for clearing.
                            var toolIdsWithExistingPastDueStatus = new ToolControlDatabase.Update.ToolStatusDb(connection)
                                .GetListOfAllForStatusType(ToolControlSystem.Enums.ToolStatuses.IssuedPastDue)
                                .Select(ts => ts.ToolID);

                            foreach (var toolId in toolIdsWithExistingPastDueStatus)
                            {
                                statusUpdates.Add(new ToolControlSystem.Wcf.WcfToolStatusUpdate(
                                    new ToolControlSystem.Wcf.WcfToolStatus()
                                    {
                                        ToolID = toolId,
                                        DateApplied = utcTime,
                                        StatusID = (int)ToolControlSystem.Enums.ToolStatuses.IssuedPastDue,
                                    },
                                    employeeId: null,
                                    clearing: true));
                            }
                        }
                    }

                    if (statusUpdates.Count > 0)
                    {
                        var wcfToolChanges = new List<ToolControlSystem.Wcf.WcfToolChangeUpdate>();

                        // Each status update gets its own change record, with no grouping by tool
                        // ID.
                        foreach (var statusUpdate in statusUpdates)
                        {
                            wcfToolChanges.Add(new ToolControlSystem.Wcf.WcfToolChangeUpdate(
                                id: statusUpdate.ToolStatus.ToolID,
                                tool: null,
                                issuedTool: null,
                                toolStatuses: new ToolControlSystem.Wcf.WcfToolStatusUpdate[] { statusUpdate },
                                toolMaintenances: null));
                        }

                        new ToolControlGUI.Tools.ToolChangeLocalUpdater(wcfToolChanges, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache)
                            .Execute(-1, mInfo.EventManager, mInfo.DbConnectionString, true);
                    }
                }
                catch (Exception e)
                {
                    Common.Log.Write(e);
                }

                // Restarted on every path, so a refresh still follows two minutes after a failed
                // pass.
                mRefreshTimer?.Start();
            }
        }
    }
}
