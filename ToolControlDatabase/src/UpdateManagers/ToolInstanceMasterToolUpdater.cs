/*
 * Moves one tool instance to a different master tool and brings the records built from the master
 * into line with it. ManageUpdate reads the tool as it was and keeps it in mPreviousTool for
 * GetPreviousInfo and LogChanges. It then points the tool's pocket, if any, at the new master and
 * saves the tool's new MasterToolID. It queues device pending updates, rewrites the issue record
 * when the issue behavior changes, and rebuilds the tool's maintenance from the new master. Last,
 * it runs ToolChangeUpdater on the changed tool.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class ToolInstanceMasterToolUpdater : IDbUpdateManager
    {
        private readonly int mToolId;
        private readonly int mNewMasterToolId;
        private readonly int mDeviceLocationId;
        private readonly int mDeviceParentLocationId;
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Stays null until ManageUpdate runs, so GetPreviousInfo returns null and LogChanges
        /// passes -1 as the old master id before then.
        /// </summary>
        private WcfTool mPreviousTool;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolInstanceMasterToolUpdater;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ToolInstanceMasterToolUpdater(int toolId, int newMasterToolId, int deviceLocationId, int deviceParentLocationId,
            IUserDefinedFieldCacheProvider udfCache)
        {
            mToolId = toolId;
            mNewMasterToolId = newMasterToolId;
            mDeviceLocationId = deviceLocationId;
            mDeviceParentLocationId = deviceParentLocationId;
            mUdfCache = udfCache;
        }

        public string GetUpdateType() => nameof(ToolInstanceMasterToolUpdater);
        public string GetUpdateInfo() => $"ToolId {mToolId}, masterToolId {mNewMasterToolId}";
        public string GetPreviousInfo() => mPreviousTool?.LogInfo();

        public List<WcfEventLog> LogChanges(LogInfo logInfo) => ToolInstanceMasterToolUpdaterChangeLogger.LogChanges(mToolId,
            mNewMasterToolId, mPreviousTool?.MasterToolID ?? -1, mDeviceLocationId, mDeviceParentLocationId, logInfo);

        public List<ValidationError> Validate(LogInfo logInfo) => ToolInstanceMasterToolUpdateValidator.Validate(mToolId,
            mNewMasterToolId, logInfo.DbConnection, mUdfCache);

        public void ManageUpdate(LogInfo logInfo)
        {
            // This captures the tool before any change; everything below edits the tool built from
            // it, so the old MasterToolID stays readable here.
            mPreviousTool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(mToolId);
            var tool = new WcfTool(mPreviousTool);

            var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
            var newMasterTool = masterToolGetter.GetByPrimaryKey(mNewMasterToolId);
            // This must be read before MasterToolID is overwritten further down, because the issue
            // behavior comparison needs the old master.
            var previousMasterTool = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);

            // A pocket holding this tool also stores a master tool id, so it is moved to the new
            // master through PocketUpdater on the same connection.
            if(tool.PocketID != null)
            {
                WcfPocket currentPocket = new WcfPocketGetter(logInfo.DbConnection).GetByPrimaryKey((int)tool.PocketID);
                currentPocket.MasterToolID = mNewMasterToolId;
                new PocketUpdater(currentPocket, mIsServiceDb, true).ManageUpdate(logInfo);
            }
            
            tool.MasterToolID = mNewMasterToolId;
            new ToolsDb(logInfo.DbConnection, mIsServiceDb).Update(tool);

            // LocationId is the tool's own DeviceLocationID, not mDeviceLocationId, so the notice
            // goes to the device that holds the tool.
            var pendingUpdate = new WcfPendingUpdate
            {
                ToolId = mToolId,
                TimeUpdated = DateTime.UtcNow,
                LocationId = tool.DeviceLocationID,
                UpdateType = PendingUpdateTypes.Maintenance | 
                             PendingUpdateTypes.BasicTool | 
                             PendingUpdateTypes.VerificationSchedule
            };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(pendingUpdate);

            // The issue record only needs rewriting when the two masters issue tools differently;
            // with equal behaviors it is left alone.
            if (previousMasterTool.IssueBehavior != newMasterTool.IssueBehavior)
            {
                // A null result means the tool is not issued, so there is no record to rewrite.
                var issuedTool = new WcfIssuedToolGetter(logInfo.DbConnection).GetByPrimaryKey(mToolId);
                if (issuedTool != null)
                {
                    var issueDb = new IssuedToolDb(logInfo.DbConnection);
                    // The record is deleted and added again with the new IssueBehavior instead of
                    // being edited in place; the second pending update tells the device about the
                    // issued-tool change.
                    issueDb.Delete(mToolId);

                    issuedTool.IssueBehavior = newMasterTool.IssueBehavior;
                    issueDb.Add(issuedTool);

                    var updatePending = new WcfPendingUpdate
                    {
                        ToolId = mToolId,
                        TimeUpdated = DateTime.UtcNow,
                        LocationId = tool.DeviceLocationID,
                        UpdateType = PendingUpdateTypes.IssuedTool | PendingUpdateTypes.VerificationSchedule
                    };
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(updatePending);
                }
            }

            // Maintenance rows from the old master no longer apply. All of them are dropped, and
            // one row is added for each maintenance of the new master. If the new master has none,
            // the tool is left with no maintenance.
            var toolMaintenanceDb = new ToolMaintenanceDb(logInfo.DbConnection, false);
            toolMaintenanceDb.DeleteAllForToolId(mToolId);

            var masterMaintenances = new MasterMaintenanceDb(logInfo.DbConnection, mIsServiceDb)
                .GetListForMasterToolId(mNewMasterToolId);
            foreach (var masterMaintenance in masterMaintenances)
            {
                var toolMaintenance = masterMaintenance.ConvertToNewToolMaintenance(mToolId);
                toolMaintenanceDb.Add(toolMaintenance);
            }

            var eventLogInfo = new EventLogInfo
            {
                DeviceLocationId = mDeviceLocationId,
                DeviceParentLocationId = mDeviceParentLocationId,
            };
            var changeUpdaters = new List<WcfToolChangeUpdate>
            {
                new WcfToolChangeUpdate(mToolId, tool: tool)
            };
            // This passes the tool carrying the new MasterToolID so the general tool-change
            // handling runs on its final state.
            new ToolChangeUpdater(changeUpdaters, eventLogInfo, mUdfCache).ManageUpdate(logInfo);
        }
    }
}
