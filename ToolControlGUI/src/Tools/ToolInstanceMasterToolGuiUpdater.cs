/*
 * Applies a change of master tool to a tool instance in the local database. GetUpdater builds a
 * ToolInstanceMasterToolUpdater from the stored ids and from the device location and its parent
 * taken from the event log info. Execute validates first and then runs ManageUpdate, and
 * FireEvents publishes a ToolUpdateEvent carrying this tool's id. The service path throws, so the
 * class is used only where ToolInstanceChangeMasterToolUpdaterFactory finds the local location
 * equal to the device location.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools;

public class ToolInstanceMasterToolGuiUpdater : AbstractGuiUpdater
{
    private readonly int mNewMasterToolId;
    private readonly int mToolId;
    private readonly EventLogInfo mLogInfo;
    private readonly IUserDefinedFieldCacheProvider mUdfCache;

    public ToolInstanceMasterToolGuiUpdater(int toolId, int newMasterToolId, EventLogInfo logInfo, IUserDefinedFieldCacheProvider udfCache)
    {
        mToolId = toolId;
        mNewMasterToolId = newMasterToolId;
        mLogInfo = logInfo;
        mUdfCache = udfCache;
    }

    protected override IDbUpdateManager GetUpdater()
    {
        return new ToolInstanceMasterToolUpdater(mToolId, mNewMasterToolId, mLogInfo.DeviceLocationId, mLogInfo.DeviceParentLocationId, mUdfCache);
    }

    public override ConditionLocations ConditionLocation { get; } = ConditionLocations.AbstractGuiUpdater_30;

    public override void Execute(IDisplayManagerInfo info)
    {
        ValidateUpdate(info);
        // Without a logged-in employee, the log records employee id -1, and the time is in UTC.
        var logInfo = new LogInfo(info.DbConnectionString, info.CurrentEmployee?.Id ?? -1, DateTime.UtcNow);
        // true asks ManageUpdate to save event logs for this change.
        ManageUpdate(logInfo, info.EventManager, true);
    }

    protected override void FireEvents(IEventAggregator eventAggregator)
    {
        eventAggregator.GetEvent<ToolUpdateEvent>().Publish(new List<int> { mToolId });
    }

    protected override void InternalUpdateToService(IDisplayManagerInfo info)
    {
        // Any route that sends this updater to the service fails here.
        throw new NotSupportedException();
    }
}
