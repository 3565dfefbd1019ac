/*
 * Sends one file transfer request for a device location to the service and publishes the processed
 * result. Execute calls the base class's SendUpdateToService, and the overrides supply its parts.
 * InternalUpdateToService replaces Update with the service's reply. GetUpdater wraps the current
 * Update in a FileTransferRequestUpdater, and FireEvents publishes that updater's processed
 * updates.
 */
using ToolControlDatabase.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// For requesting a file transfer once
    /// </summary>
    public class FileTransferGuiRequester : AbstractGuiUpdater
    {
        #region Fields

        private readonly int mDeviceLocationId;
        /// <summary>
        /// This is set only in GetUpdater, and FireEvents dereferences it, so GetUpdater must have
        /// run before FireEvents.
        /// </summary>
        private FileTransferRequestUpdater mUpdater;

        #endregion

        /// <inheritdoc/>
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateRequestGui;

        /// <summary>
        /// The output of our service call, may be different from input.
        /// </summary>
        public WcfFileTransferRequest Update { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileTransferGuiRequester(WcfFileTransferRequest update, int deviceLocationId)
        {
            mDeviceLocationId = deviceLocationId;
            Update = update;
        }

        /// <inheritdoc />
        protected override IDbUpdateManager GetUpdater()
        {
            // The updater wraps Update as it stands when this is called, which is the service's
            // reply if InternalUpdateToService ran first.
            mUpdater = new FileTransferRequestUpdater(Update);
            return mUpdater;
        }

        /// <inheritdoc />
        protected override void FireEvents(Microsoft.Practices.Composite.Events.IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<FileTransferRequestUpdateEvent>()
                .Publish(mUpdater.ProcessedUpdates.ToArray());
        }

        /// <inheritdoc />
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            Update = info.ServiceInterface.DeviceFileTransferRequest(Update, mDeviceLocationId);
        }

        #region Public interface

        /// <summary>
        /// Triggers the executor and downloader.
        /// </summary>
        public override void Execute(IDisplayManagerInfo info)
        {
            SendUpdateToService(info);
        }

        #endregion
    }
}
