using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlOperations;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    /// <summary>
    /// Contains extension method that logs only the change specified in the WcfProfilesGrantingUpdate.
    /// </summary>
    public static class ProfilesGrantingChangeLogger
    {
        /// <summary>
        /// Determines difference between update and old and generates event logs for each value changed.
        /// This needs to be done any time something is sent because this table does not look like the others
        /// </summary>
        /// <param name="update">Changes to save</param>
        /// <param name="old">Current values</param>
        /// <returns>Returns list of wcfEventLogs for changes between update and old</returns>
        public static List<WcfEventLog> LogChanges(this WcfProfilesGrantingUpdate update, WcfProfilesGrantingUpdate old, LogInfo info)
        {
            // The whole granted set is resent on each update, so additions and removals are found
            // by comparing target profile ids in both directions. Both lists must be non-null.
            List<WcfEventLog> logs = new List<WcfEventLog>();

            // Update to Profiles Granting changes the entire set of data.
            // Profiles can be removed or added. So for simplicity this will detect removed and
            // Added profile granting
            Update.ProfileDb pDb = new Update.ProfileDb(info);
            WcfProfileGetter profDb = new WcfProfileGetter(info.DbConnection);
            // Each name lookup is a separate database fetch, made once for the granting profile
            // and once per changed target.
            string profileName = profDb.GetByPrimaryKey(update.ProfileId).Name;
            // Add
            foreach (WcfProfileGranting newPg in update.ProfilesGranted)
            {
                // A target present in both lists writes nothing. Only a target id appearing or
                // disappearing is logged.
                if (old.ProfilesGranted.FirstOrDefault(pg => pg.TargetProfileId == newPg.TargetProfileId) == null)
                {
                    // This was not found, it should be logged as added
                    logs.Add(ProfileLogBuilder.ProfileGrantingEnabled(info.LogTime, info.EmployeeId,
                        update.ProfileId, newPg.TargetProfileId, profileName, profDb.GetByPrimaryKey(newPg.TargetProfileId).Name));
                }
            }
            // Delete
            foreach (WcfProfileGranting oldPg in old.ProfilesGranted)
            {
                if (update.ProfilesGranted.FirstOrDefault(pg => pg.TargetProfileId == oldPg.TargetProfileId) == null)
                {
                    // This was not found, it should be logged as removed
                    logs.Add(ProfileLogBuilder.ProfileGrantingDisabled(info.LogTime, info.EmployeeId,
                        update.ProfileId, oldPg.TargetProfileId, profileName, profDb.GetByPrimaryKey(oldPg.TargetProfileId).Name));
                }
            }
            return logs;
        }
    }
}
