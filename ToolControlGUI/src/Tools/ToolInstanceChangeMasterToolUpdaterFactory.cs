using System;

namespace ToolControlGUI.Tools;

/// <summary>
/// this is something where we don't do full get/edit/publish because we have a simple operation that doesn't merit it. we still need to be able
/// to hand it off either way to the server or run it here along with notifications, etc. this is a set of classes such that we can communicate
/// a purposed action to the server
/// </summary>
public static class ToolInstanceChangeMasterToolUpdaterFactory
{
    public static void ExecuteUpdater(IDisplayManagerInfo info, int toolInstanceId, int newMasterToolId, int deviceLocationId, int? localLocationId = null)
    {
        GetUpdater(info, toolInstanceId, newMasterToolId, deviceLocationId, localLocationId).Invoke();
    }

    /// <summary>
    /// Runs locally only when the local location equals the device location; a null local location
    /// never matches, so the change is sent remotely.
    /// </summary>
    private static Action GetUpdater(IDisplayManagerInfo info, int toolInstanceId, int newMasterToolId, int deviceLocationId, int? localLocationId = null)
    {
        if (localLocationId == deviceLocationId)
            return () => new ToolInstanceMasterToolGuiUpdater(toolInstanceId, newMasterToolId, info.EventInfo, info.UserDefinedFieldCache).Execute(info);
        return () => new ToolInstanceChangeMasterToolRemoteUpdater(toolInstanceId, newMasterToolId, deviceLocationId).Execute(info);
    }
}
