using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    /// <summary>
    /// This is meant to be the reverse of ToolResponsibilityRequester.
    /// But where ToolResponsibilityRequester only affects the root level tool it is told to
    /// this will have to try and reverse all the children as wel,
    /// AND each tool will be issued to the designated person, not just the person who has them, after.
    /// There are several new scenarios here that were not handled in the ToolResponsibilityRequester Updater:
    ///     Offline transfers where you refuse the request.  (Who the tools issued to doesn't matter)
    ///     Someone transfers tools to person who has children kit tools immediately after getting them,
    ///         then refuses transfer.  (Who the tools are issued to DOES matter.  Take from the admin settings
    /// </summary>
    public class ToolResponsibilityReleaser : AbstractToolResponsibilityUpdater
    {
        /// <summary>
        /// Undoes a responsibility request: each listed tool is issued to the transferring
        /// employee, then those tools and all their kit descendants are assigned to the admin
        /// location.
        /// </summary>
        public override ConditionLocations ConditionLocation => ConditionLocations.ToolResponsibilityReleaser;

        /// <summary>
        /// Set only in ManageUpdate; LogChanges dereferences it and would throw if called first.
        /// </summary>
        WcfToolResponsibilityUpdate mKitChildren;
        readonly List<ToolControlSystem.Wcf.WcfEventLog> mToolIssueEventLogs = new List<WcfEventLog>();

        public ToolResponsibilityReleaser(WcfToolResponsibilityUpdate update, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
            : base(update, deviceLocationId, udfCache){}

        public override string GetUpdateType() => nameof(ToolResponsibilityReleaser);

        public override List<WcfEventLog> LogChanges(LogInfo logInfo) => mToolIssueEventLogs.Concat(
                ToolResponsibilityChangeLogger.LogChanges(mKitChildren, mPreviousItems, mKitChildren.AdminLocationId, logInfo))
            .Concat(ToolResponsibilityChangeLogger.LogChanges(mUpdate, mPreviousItems, mUpdate.AdminLocationId, logInfo)).ToList();

        public override void ManageUpdate(LogInfo logInfo)
        {
            var toolDb = new ToolsDb(logInfo.DbConnection, false);
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);

            var issuedToolDb = new IssuedToolDb(logInfo.DbConnection);

            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);

            var changeUpdaters = new List<WcfToolChangeUpdate>();

            // All tools will be issued to the designated employee, regardless of who had them, now.
            foreach (var toolId in mUpdate.ToolIds)
            {
                var issued = issuedToolDb.GetById(toolId);
                int addedQty = 0;
                // Untracked tools get a new issue record of quantity 1, and addedQty tells the
                // change updater a unit was added.
                if (issued == null)
                {
                    issued = new WcfIssuedTool
                    {
                        EmployeeId = -1,
                        ToolId = toolId,
                        LoggingToolId = toolId,
                        IssuedTime = logInfo.LogTime,
                        Quantity = 1
                    };
                    addedQty = 1;
                }

                // Tools already issued to the transferring employee produce no change update.
                if (issued.EmployeeId != mUpdate.TransferringEmployeeId)
                {
                    issued.EmployeeId = mUpdate.TransferringEmployeeId; 
                    changeUpdaters.Add(new WcfToolChangeUpdate(toolId,
                        issuedTool: new WcfIssuedToolUpdate(issued, logInfo.EmployeeId, addedQty, 0)));
                }
            }

            var eventLogInfo = new EventLogInfo
            {
                CurrentEmployeeId = logInfo.EmployeeId,
                DeviceLocationId = mDeviceLocationId
            };
            var toolChangeUpdater = new ToolChangeUpdater(changeUpdaters, eventLogInfo, mUdfCache);
            toolChangeUpdater.ManageUpdate(logInfo);
            // Issue events are captured here because LogChanges puts them ahead of the
            // responsibility events.
            mToolIssueEventLogs.AddRange(toolChangeUpdater.LogChanges(logInfo));

            var toolParentChildDb = new ToolsParentChildDb(logInfo.DbConnection);

            var childToolIds = new List<int>();

            mUpdate.ToolIds.ForEach(tId => fetchChildren(tId));

            // Depth first; each child is added after its own descendants, so the deepest tools
            // come first in the list.
            void fetchChildren(int toolId)
            {
                toolParentChildDb.GetChildIdListForParentId(toolId)
                    .ForEach(cId => { fetchChildren(cId);
                        childToolIds.Add(cId);
                    });
            }

            mKitChildren = new WcfToolResponsibilityUpdate(childToolIds, mUpdate.AdminLocationId, mUpdate.TransferringEmployeeId,
                true, false);

            // Kit children come before the requested tools; a tool listed twice or reachable twice
            // is processed twice.
            mKitChildren.ToolIds.Concat(mUpdate.ToolIds).ToList().ForEach(toolId =>
            {
                mPreviousItems.Add(toolGetter.GetByPrimaryKey(toolId));

                toolDb.UpdateToolResponsibility(toolId, mUpdate.AdminLocationId);

                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    ToolId = toolId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = mDeviceLocationId,
                    UpdateType = PendingUpdateTypes.Maintenance | PendingUpdateTypes.BasicTool | PendingUpdateTypes.VerificationSchedule,
                });

                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    ToolId = toolId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = mDeviceLocationId,
                    UpdateType = PendingUpdateTypes.ToolResponsibilityChange | PendingUpdateTypes.VerificationSchedule | PendingUpdateTypes.Items
                });
            });
        }
    }
}
