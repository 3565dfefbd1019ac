/*
 * Applies one profile add, update or delete to the database and protects profiles whose names are
 * listed in ProfileDefaults.ProtectedNames. Validate checks the incoming profile. ManageUpdate
 * enforces the protection rules, loads the stored profile into mPreviousItem, then adds, deletes
 * or updates it. GetPreviousInfo and LogChanges read mPreviousItem, which is null until
 * ManageUpdate runs, so they show the prior state only after that call. A delete also removes the
 * profile's granting rows and stores the events returned by the delete in RecordedEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Constants;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class ProfileUpdater : IDbUpdateManager
    {
        private readonly WcfProfile mUpdate;
        /// <summary>
        /// Stored copy of the profile, read in ManageUpdate; it stays null when the id has no row
        /// yet.
        /// </summary>
        private WcfProfile mPreviousItem;
        /// <summary>
        /// When false, ids come from the caller and name clashes with other ids are cleared before
        /// saving.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfileUpdate;

        public ProfileUpdater(WcfProfile update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ProfileUpdater);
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
            return ProfileChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfProfileValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // A protected name is accepted only if the profile equals the one its default
            // generator builds. First throws InvalidOperationException when ProtectedNameCreators
            // has no entry for that name.
            if (ProfileDefaults.ProtectedNames.Any(pd =>
                string.Equals(pd, mUpdate.Name, StringComparison.OrdinalIgnoreCase)))
            {
                if (!ProfileDefaults.ProtectedNameCreators.First(
                        pnc => string.Equals(pnc.Name, mUpdate.Name, StringComparison.OrdinalIgnoreCase))
                    .Generator.Invoke().ProfilesMatch(mUpdate))
                {
                    throw new ArgumentException("Cannot update protected profile " + mUpdate.Name +
                                                 " to non-default values");
                }
            }
            else if (mUpdate.Protected)
            {
                throw new ArgumentException(
                    $"Cannot set protected bit for non protected profile {mUpdate.Name}");
            }
            var profileDb = mUseDbIdentity
                ? new ProfileDb(logInfo)
                : new ProfileDb(logInfo.DbConnection, mUseDbIdentity);
            var profileGetter =
                new WcfProfileGetter(logInfo.DbConnection);

            // Runs before the previous row is read, passing both the update's id and its name.
            if (!mUseDbIdentity)
                profileDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            mPreviousItem = profileGetter.GetByPrimaryKey(mUpdate.Id);
            // A stored default profile cannot be renamed. The comparison ignores case, so a change
            // only in letter case, such as "Admin" to "admin", passes.
            if (mPreviousItem != null && ProfileDefaults.ProtectedNames.Any(pd =>
                                          string.Equals(pd, mPreviousItem.Name, StringComparison.OrdinalIgnoreCase))
                                      && !string.Equals(mUpdate.Name, mPreviousItem.Name,
                                          StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Attempt to change name on default profile " + mPreviousItem.Name);
            }

            // With no stored row, deleting a missing id throws only under database identity and is
            // otherwise ignored. Any other request becomes an add.
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    if (mUseDbIdentity)
                        throw new ArgumentException($"Cannot delete non-existing profile id {mUpdate.Id}");
                    return;
                }
                profileDb.Add(mUpdate);
                return;
            }

            if (mUpdate.Delete)
            {
                // A stored ReplacementProfileId marks the profile as already deleted, so a second
                // delete is refused.
                if (mPreviousItem.ReplacementProfileId.HasValue)
                    throw new ArgumentException($"Cannot delete already deleted profile id {mUpdate.Id}");
                if (mPreviousItem.Protected)
                    throw new ArgumentException(
                        $"Cannot delete protected profile {mPreviousItem.Id} ({mPreviousItem.Name})");
                // Looked up only when the request names a replacement. The lookup may still return
                // null, and that null is passed on to Delete.
                var replacementProfile = mUpdate.ReplacementProfileId.HasValue
                    ? profileGetter.GetByPrimaryKey(mUpdate.ReplacementProfileId.Value)
                    : null;

                // remove all profiles granting
                new ProfilesGrantingDb(logInfo.DbConnection).RemoveAllProfilesGranting(mUpdate.Id);

                // Granting rows are removed before the profile itself. The events that Delete
                // returns are kept for the caller.
                RecordedEvents.AddRange(profileDb.Delete(mUpdate, replacementProfile));
                return;
            }
            profileDb.Update(mUpdate);
        }
    }
}
