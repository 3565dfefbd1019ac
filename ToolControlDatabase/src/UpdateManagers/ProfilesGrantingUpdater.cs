/*
 * Replaces the whole list of granted profiles for one master profile. Validate always returns an
 * empty list, so ManageUpdate does every check itself: the master must exist and must not have
 * been replaced. ManageUpdate then records the current list in mPreviousItem and writes the new
 * one. LogChanges compares the two lists, so it depends on ManageUpdate having run first.
 */
using System;
using System.Collections.Generic;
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
    /// Manages updates to secondary access for a master, which is a list of all masters that have that master as 
    /// secondary access. 
    /// </summary>
    public class ProfilesGrantingUpdater : IDbUpdateManager
    {
        private readonly WcfProfilesGrantingUpdate mUpdate;
        /// <summary>
        /// Set in ManageUpdate to the granted list as stored before the write.
        /// </summary>
        private WcfProfilesGrantingUpdate mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfileGrantingUpdate;

        public ProfilesGrantingUpdater(WcfProfilesGrantingUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ProfilesGrantingUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return ProfilesGrantingChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // Only a null list is rejected. An empty array gets through to the update.
            if (mUpdate.ProfilesGranted == null) throw new ArgumentNullException(nameof(mUpdate.ProfilesGranted));
            var profilesGrantingDb = new ProfilesGrantingDb(logInfo.DbConnection);
            var masterProfile =
                new WcfProfileGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ProfileId);
            if (masterProfile == null)
                throw new ArgumentException($"ProfileId {mUpdate.ProfileId} not found");
            // A master with a ReplacementProfileId has been deleted, so no grants may be attached
            // to it.
            if (masterProfile.ReplacementProfileId.HasValue)
                throw new ArgumentException(
                    $"ProfileId {mUpdate.ProfileId} ({masterProfile.Name}) has been replaced");

            // Built before the write, so it holds the old list. Building it after the write would
            // capture the new one.
            mPreviousItem = new WcfProfilesGrantingUpdate
            {
                ProfileId = mUpdate.ProfileId,
                ProfilesGranted = profilesGrantingDb.GetProfilesGrantingForId(mUpdate.ProfileId).ToArray()
            };

            // The full submitted array is handed over for the master in a single call.
            profilesGrantingDb.UpdateProfilesGrantingForMaster(mUpdate.ProfileId, mUpdate.ProfilesGranted);
        }
    }
}
