/*
 * Wraps a list of master tool updates, with an optional new image file, for sending to the
 * service. When editing an existing tool, InternalUpdateToService pushes the image before the
 * service call. When creating one, it pushes the image after the call, using the list the service
 * returns. GetUpdater builds a MasterToolUpdater over the same list, and FireEvents announces the
 * changed ids. Validate allows an image upload only with a single update.
 */
using Microsoft.Practices.Composite.Events;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolGuiUpdater : AbstractGuiUpdater
    {
        #region Private Fields

        private readonly string mNewImageFilePath;
        private readonly int? mDeviceDbLocationId;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        #endregion Private Fields

        /// <summary>
        /// InternalUpdateToService replaces this with the list the service returns, so anything
        /// reading it afterwards sees the returned entries.
        /// </summary>
        public List<WcfMasterToolUpdate> UpdateList { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.MasterToolGuiUpdater;
        #region Constructor

        public MasterToolGuiUpdater(List<WcfMasterToolUpdate> updateList, int? deviceDbLocationId, IUserDefinedFieldCacheProvider udfCache, string newImageFilePath = null)
        {
            UpdateList = updateList;
            mDeviceDbLocationId = deviceDbLocationId;
            mNewImageFilePath = newImageFilePath;
            mUdfCache = udfCache;
        }

        #endregion Constructor

        #region Abstract Class Methods

        protected override IDbUpdateManager GetUpdater()
        {
            return new MasterToolUpdater(UpdateList, mDeviceDbLocationId, mUdfCache, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish(UpdateList.Select(u => u.Id).ToList());
            // Only updates that carry a MasterMaintenances list count as maintenance changes; for
            // example ids 5 and 7, where only 7 has maintenances, publish [5,7] and then [7].
            eventAggregator.GetEvent<MasterMaintenanceUpdateEvent>().Publish(UpdateList.Where(u => u.MasterMaintenances != null).Select(u => u.Id).ToList());
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // A null or empty list has nothing to send, and the first entry is indexed below, so
            // this guard must come first.
            if (UpdateList == null || UpdateList.Count == 0)
            {
                return;
            }

            //Only updated if new.
            bool isNew = UpdateList[0].Id == -1;

            //Handler image success / failure first(it's my belief that the more likly to fail function must be first)
            if (!isNew && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // Uses the tool data from the outgoing list, which already holds an id other than
                // -1 because isNew is false here.
                var imagePusher = new ImagePusher(UpdateList[0].MasterTool, mNewImageFilePath, info.StreamInterface);
                imagePusher.Push();
            }

            //Do updates
            UpdateList = info.ServiceInterface.MasterToolsUpdate(UpdateList);

            //Add new images if new
            if (isNew && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // By now the service update has already been sent; failures in this push go
                // through ExceptionDisplayHandler under their own condition location.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolGuiUpdater_ImagePusher, info, () =>
                {
                    var imagePusher = new ImagePusher(UpdateList[0].MasterTool, mNewImageFilePath, info.StreamInterface);

                    imagePusher.Push();

                });
            }
        }

        #endregion Abstract Class Methods
        #region Method Overrides

        public override List<ValidationError> Validate(LogInfo logInfo = null)
        {
            var errors = base.Validate(logInfo);

            //Can only add one image.
            if (UpdateList.Count != 1
                && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // Example: two updates with an image path give this error, while one update, or
                // any count without an image path, gives none.
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Image, null, "Update count must be 1 if updating image"));
            }
            return errors;
        }

        #endregion Method Overrides
    }
}
