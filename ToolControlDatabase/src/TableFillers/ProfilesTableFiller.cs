#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Constants;
using ToolControlDatabase.Update;
using ToolControlDatabase.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.TableFillers
{
    public static class ProfilesTableFiller
    {
        /// <summary>
        /// When new permissions are introduced or removed in code, the db profiles table must be updated to match.  Adding only is done here.  Removal must
        /// be manually done in the database after migrating to new version.
        /// 
        /// In addition, existing values in the profiles database table must be corrected if they don't match expected for any reason
        /// </summary>
        public static void FillProfilesTableWithMissingTasks(DbConnection dbConnection, bool isServiceDb, StringBuilder? logs = null)
        {
            Boolean changesWereMade = false;
            //In practice this will generally only have to add admin or other higher-level tasks that are neither legacy nor migrated for any particular type of installation
            foreach (String taskName in Enum.GetNames(typeof(ToolControlSystem.Enums.Permissions)))
            {
                // Each Permissions enum name is expected to map to one bit column of the same name
                // on Profiles, so a missing column means a permission added in code.
                if (DbModificationHelper.DbColumnExists("Profiles", taskName, dbConnection) == false)
                {
                    logs?.AppendLine("Adding: " + taskName);
                    int defaultValue = 0;
                    // The NOT NULL constraint needs a default so existing rows can be filled in;
                    // every existing profile starts without the new right.
                    using (var addColumnQuery = DalFactory.GetDbCommand($"ALTER TABLE Profiles ADD [{taskName}] bit CONSTRAINT DF_Profiles_{taskName} DEFAULT {defaultValue} NOT NULL", dbConnection))
                    {
                        addColumnQuery.ExecuteNonQuery();
                    }
                    changesWereMade = true;
                }
            }

            // Protected profiles are only rewritten when a column was added, because a new column
            // leaves them at 0 even where their generator grants the right.
            if (changesWereMade)
            {
                //Even though not new, make sure the protected profiles have at least rights required for them to function
                ProfileDb profileUpdater = new (dbConnection, isServiceDb);
                foreach(ProfileDefaults.ProtectedProfileInfo protectedProfile in ProfileDefaults.ProtectedNameCreators)
                {
                    var updatedProfile = protectedProfile.Generator();
                    // The generated profile has no database id, so the id of the active row with
                    // the same name is looked up before the update.
                    updatedProfile.Id = profileUpdater.GetActiveIdByName(protectedProfile.Name);
                    profileUpdater.Update(updatedProfile);
                }
            }
        }

        /// <summary>
        /// Overwrites any profiles that don't match the defaults.
        /// So responsible for changing values in existing entries, adding new entries, and deleting old entries.  Values in mProtectedNames cannot be deleted
        /// as they would get re-added anyway.
        /// 
        /// May use the db connection to lookup ids of protected profiles that have been cloned
        /// </summary>
        public static void InitializeDefaultProfiles(DbConnection dbConnection, bool isServiceDb, StringBuilder? logs)
        {
            if(isServiceDb)
            {
                // The getter is kept so the profile list can be reread after the profile updates
                // have run.
                var dbProfiles = new Getters.WcfProfileGetter(dbConnection);
                List<WcfProfile> existingProfiles = dbProfiles.FilterByActive();

                // -1 is passed as the second argument to LogInfo for changes made by this routine.
                LogInfo logInfo = new LogInfo(dbConnection, -1, DateTime.UtcNow);

                foreach (WcfProfile profileUpdate in GetUpdatesToProtectedProfiles(existingProfiles, logs))
                {
                    new UpdateManagers.ProfileUpdater(profileUpdate, isServiceDb).ManageUpdate(logInfo);
                }

                ProfilesGrantingDb profilesGrantingDb = new ProfilesGrantingDb(dbConnection);
                // Profiles are reread here so that protected profiles created by the loop above
                // have ids when their granting rows are built.
                foreach (var profileGrantingUpdate in GetUpdatesToProtectedProfilesGranting(dbProfiles.FilterByActive(), profilesGrantingDb, logs))
                {
                    new ProfilesGrantingUpdater(profileGrantingUpdate, isServiceDb).ManageUpdate(logInfo);
                }
            }
            else
            {
                // This routine only runs against the service database and throws
                // NotSupportedException otherwise.
                throw new NotSupportedException("Only supported on service");
            }
        }

        /// <summary>
        /// Builds the profile updates without writing anything. Names are matched
        /// case-insensitively, missing protected profiles are returned without an id so they get
        /// added, and mismatched ones keep the existing id.
        /// </summary>
        public static List<WcfProfile> GetUpdatesToProtectedProfiles(List<WcfProfile> existingProfiles, StringBuilder? logs)
        {
            List<WcfProfile> updatedProfiles = new List<WcfProfile>();

            foreach (ProfileDefaults.ProtectedProfileInfo protectedProfile in ProfileDefaults.ProtectedNameCreators)
            {
                WcfProfile? existingProfile = existingProfiles.FirstOrDefault(ep => String.Equals(ep.Name, protectedProfile.Name, StringComparison.OrdinalIgnoreCase));
                WcfProfile expectedProfile = protectedProfile.Generator();
                if (existingProfile == null)
                {
                    logs?.AppendLine("Protected profile " + protectedProfile.Name + " did not exist");
                    updatedProfiles.Add(expectedProfile);
                }
                else if(existingProfile.ProfilesMatch(expectedProfile) == false)
                {
                    logs?.AppendLine("Protected profile " + protectedProfile.Name + " does not match expected");
                    expectedProfile.Id = existingProfile.Id;
                    updatedProfiles.Add(expectedProfile);
                }
            }

            //Protected property should be obsolete, but there may be some installations with the property still set
            foreach (WcfProfile protectedProfileThatIsNot in existingProfiles.Where(ep => ep.Protected && ProfileDefaults.ProtectedNames.Any(pn => String.Equals(pn, ep.Name, StringComparison.OrdinalIgnoreCase)) == false).ToList())
            {
                protectedProfileThatIsNot.Protected = false;
                logs?.AppendLine("Profile " + protectedProfileThatIsNot.Name + " is protected and should not be.  Updating");
                updatedProfiles.Add(protectedProfileThatIsNot);
            }

            return updatedProfiles;
        }

        /// <summary>
        /// Compares only the grants between protected profiles. Every protected profile must
        /// already exist in existingProfiles, otherwise the null-forgiving lookup or First throws.
        /// </summary>
        public static List<WcfProfilesGrantingUpdate> GetUpdatesToProtectedProfilesGranting(List<WcfProfile> existingProfiles, ProfilesGrantingDb dbGrantingProfiles, StringBuilder? logs)
        {
            List<WcfProfilesGrantingUpdate> updatedProfiles = new List<WcfProfilesGrantingUpdate>();
            foreach (ProfileDefaults.ProtectedProfileInfo protectedProfile in ProfileDefaults.ProtectedNameCreators)
            {
                WcfProfile existing = existingProfiles.FirstOrDefault(ep => String.Equals(ep.Name, protectedProfile.Name, StringComparison.OrdinalIgnoreCase))!;
                List<int> expectedGrantingProtectedIds = new List<int>();
                foreach (String expectedName in protectedProfile.GrantableProtectedProfileNames)
                {
                    expectedGrantingProtectedIds.Add(existingProfiles.First(ep => String.Equals(ep.Name, expectedName, StringComparison.OrdinalIgnoreCase)).Id);
                }

                List<WcfProfileGranting> existingGranting = dbGrantingProfiles.GetProtectedProfilesGranting(existing.Id);
                List<int> actualGrantingProtectedIds = existingGranting.Select(pg => pg.TargetProfileId).ToList();

                // Treated as equal when the counts match and no actual id is missing from the
                // expected list. This assumes there are no duplicate ids.
                if (actualGrantingProtectedIds.Count != expectedGrantingProtectedIds.Count || actualGrantingProtectedIds.Except(expectedGrantingProtectedIds).Count() > 0)
                {
                    logs?.AppendLine("Protected profile " + protectedProfile.Name + " does not have expected protected granting rights.  Correcting");
                    WcfProfilesGrantingUpdate profileGrantingUpdate = new WcfProfilesGrantingUpdate
                    {
                        ProfileId = existing.Id,
                    };

                    // The full granting list is rebuilt: grants to non-protected profiles are
                    // kept, and only the protected targets are replaced, because the update sends
                    // the whole set.
                    List<WcfProfileGranting> grantings = dbGrantingProfiles.GetProfilesGrantingForId(existing.Id);
                    grantings.RemoveAll(pg => actualGrantingProtectedIds.Contains(pg.TargetProfileId));
                    List<WcfProfileGranting> expectedProtectedGranting = expectedGrantingProtectedIds.Select(pg => new WcfProfileGranting { GrantingProfileId = existing.Id, TargetProfileId = pg }).ToList();
                    grantings.AddRange(expectedProtectedGranting);
                    profileGrantingUpdate.ProfilesGranted = grantings.ToArray();

                    updatedProfiles.Add(profileGrantingUpdate);
                }
            }

            return updatedProfiles;
        }
    }
}
