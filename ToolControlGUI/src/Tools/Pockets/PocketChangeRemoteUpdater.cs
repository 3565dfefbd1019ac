/*
 * Sends a pocket change to the service for a given device location and then announces it through
 * the event aggregator. InternalUpdateToService replaces the held pocket with the one the service
 * returns, and FireEvents publishes PocketUpdateEvent with the held pocket's ID. There is no
 * database update manager, validation always passes with no errors, and ManageUpdate does nothing.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Tools.ParentChild;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlDatabase;

namespace ToolControlGUI.Tools.Pockets
{
    public class PocketChangeRemoteUpdater : AbstractGuiUpdater
    {

        /// <summary>
        /// Not readonly because the service call overwrites it with the returned pocket.
        /// </summary>
        WcfPocket mUpdate;
        readonly int mDeviceLocationId;

        /// <summary>
        /// POCKET_CHANGE_ISSUE combined with the base class's local-storage and log masks.
        /// </summary>
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.POCKET_CHANGE_ISSUE | AbstractGuiUpdater.LOCAL_STORAGE_MASK | AbstractGuiUpdater.LOG_MASK;

        public PocketChangeRemoteUpdater(WcfPocket update, int deviceLocationId)
        {
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // No database update manager is supplied; the pocket change goes through the service
            // call.
            return null;
        }

        public override List<ValidationError> Validate(LogInfo logInfo)
        {
            // Always an empty list, so validation never blocks the update.
            return new List<ValidationError>(0);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            mUpdate = info.ServiceInterface.PocketChangeUpdate(mUpdate, mDeviceLocationId);
        }

        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        { }
    }
}
