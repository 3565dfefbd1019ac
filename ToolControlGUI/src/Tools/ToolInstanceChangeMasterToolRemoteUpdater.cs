/*
 * Sends a change of master tool for one tool instance to the service instead of applying it
 * locally. Only InternalUpdateToService does work, passing the three stored ids to
 * ToolInstanceChangeMasterToolUpdate. ToolInstanceChangeMasterToolUpdaterFactory picks this class
 * when the local location differs from the device location.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools;

internal class ToolInstanceChangeMasterToolRemoteUpdater : AbstractGuiUpdater
{
    private readonly int mToolInstanceId;
    private readonly int mNewMasterToolId;
    private readonly int mDeviceLocationId;

    public override ConditionLocations ConditionLocation => ConditionLocations.ToolInstanceChangeMasterToolLocalUpdater_1;

    public ToolInstanceChangeMasterToolRemoteUpdater(int toolInstanceId, int newMasterToolId, int deviceLocationId)
    {
        mToolInstanceId = toolInstanceId;
        mNewMasterToolId = newMasterToolId;
        mDeviceLocationId = deviceLocationId;
    }

    protected override IDbUpdateManager? GetUpdater()
    {
        // There is no local database update manager, since the change is made by the service.
        return null;
    }

    public override List<ValidationError> Validate(LogInfo logInfo)
    {
        // An empty list, so validation never blocks the service call.
        return new List<ValidationError>(0);
    }

    protected override void FireEvents(IEventAggregator eventAggregator)
    {
    }

    protected override void InternalUpdateToService(IDisplayManagerInfo info)
    {
        info.ServiceInterface.ToolInstanceChangeMasterToolUpdate(mToolInstanceId, mNewMasterToolId, mDeviceLocationId);
    }

    public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
    {
    }
}
