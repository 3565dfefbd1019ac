/*
 * Sends one verification update from the GUI to the service: the overridden hooks supply a
 * VerificationUpdater for the database side, push any newly chosen image over the stream
 * interface, send the update through the service interface, and publish a VerificationUpdateEvent
 * with the verification's id. For an existing verification the image is pushed before the service
 * call. For a new one (id -1) it is pushed afterwards, using the verification the service
 * returned.
 */
using Microsoft.Practices.Composite.Events;
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.VerificationGuiUpdaterImageError;

        public WcfVerificationUpdate Update { get; private set; }
        private readonly string mNewImageFilePath;

        public VerificationGuiUpdater(WcfVerificationUpdate update, string newImageFilePath = null)
        {
            Update = update;
            mNewImageFilePath = newImageFilePath;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new VerificationUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<VerificationUpdateEvent>().Publish(Update.Verification.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // An id of -1 marks a verification not yet stored; the info editor's CreateNew sets
            // exactly this value.
            bool addMode = Update.Verification.Id == -1;

            if (!addMode && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                new ImagePusher(Update.Verification, mNewImageFilePath, info.StreamInterface).Push();
            }

            // The returned update replaces Update, so the add-mode push below and FireEvents work
            // on the verification the service sent back rather than the one sent.
            Update = info.ServiceInterface.VerificationUpdate(Update);

            if (addMode && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // The add-mode push goes through ExceptionHelper.ExceptionDisplayHandler under its
                // own condition location, unlike the push for an existing verification above.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.VerificationGuiUpdater_AddModeImagePush_StreamError, info, () => new ImagePusher(Update.Verification, mNewImageFilePath, info.StreamInterface).Push());
            }
        }
    }
}
