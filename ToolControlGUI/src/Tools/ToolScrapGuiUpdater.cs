/*
 * Sends a scrap request for a list of tool ids to the service through ToolScrapAtOrgLoc. There is
 * no local update manager, validation returns no errors, and no events are fired. ManageUpdate
 * does nothing, so all of the work happens on the service side.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.ChangeLogging;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools;

public class ToolScrapGuiUpdater : AbstractGuiUpdater
{
    /// <summary>
    /// The caller's list is stored as given, not copied.
    /// </summary>
    private List<int> mUpdate;

    public override ConditionLocations ConditionLocation => ConditionLocations.ToolActionScrapdOverlayVMVM_22;

    public ToolScrapGuiUpdater(List<int> update)
    {
        mUpdate = update;
    }

    protected override IDbUpdateManager? GetUpdater()
    {
        return null;
    }

    public override List<ValidationError> Validate(LogInfo logInfo)
    {
        return new(0);
    }

    protected override void FireEvents(IEventAggregator eventAggregator)
    {
    }

    protected override void InternalUpdateToService(IDisplayManagerInfo info)
    {
        info.ServiceInterface.ToolScrapAtOrgLoc(mUpdate);
    }

    public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
    {
    }
}
