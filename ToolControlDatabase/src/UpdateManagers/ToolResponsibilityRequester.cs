/*
 * Sends a responsibility request for each tool in the update to the update's home location as a
 * pending device update. It reads each tool's current row first and keeps it in mPreviousItems, so
 * GetPreviousInfo can show the state at request time. Change logging goes through the static
 * LogChanges, which takes the old tool list from the caller.
 */
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;

namespace ToolControlDatabase.UpdateManagers
{
    /// <summary>
    /// Queues a responsibility request to each tool's home location only; no tool row is changed
    /// here and children are not included.
    /// </summary>
    public class ToolResponsibilityRequester : AbstractToolResponsibilityUpdater
    {
        public override ConditionLocations ConditionLocation => ConditionLocations.ToolResponsibilityRequester;

        public ToolResponsibilityRequester(WcfToolResponsibilityUpdate update, int deviceLocationId, 
            IUserDefinedFieldCacheProvider udfCache) : base(update, deviceLocationId, udfCache)
        {
        }

        public override string GetUpdateType() => nameof(ToolResponsibilityRequester);

        /// <summary>
        /// The instance overload cannot be used; callers use the static overload and supply the old
        /// tool list.
        /// </summary>
        public override List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            throw new NotSupportedException();
        }

        public static List<WcfEventLog> LogChanges(LogInfo logInfo, List<WcfTool> oldTools, WcfToolResponsibilityUpdate update)
        {   
            // Logs against the home location, whereas the releaser logs against the admin
            // location.
            return ToolResponsibilityChangeLogger.LogChanges(update, oldTools, update.HomeLocationId, logInfo);
        }

        public override void ManageUpdate(LogInfo logInfo)
        {
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            foreach (var toolId in mUpdate.ToolIds)
            {
                // A tool id listed twice in the update is read and stored twice, so it appears
                // twice in the previous info.
                mPreviousItems.Add(toolGetter.GetByPrimaryKey(toolId));

                // UpdateId carries the requesting employee's id, and LocationId is the home
                // location rather than mDeviceLocationId.
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    UpdateId = logInfo.EmployeeId,
                    ToolId = toolId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = mUpdate.HomeLocationId,
                    UpdateType = PendingUpdateTypes.ToolResponsibilityChange
                });
            }
        }
    }
}
