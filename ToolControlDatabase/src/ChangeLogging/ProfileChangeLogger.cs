/*
 * Produces event-log entries for a profile save: creation, deletion or migration, a name change, a
 * protected-flag change and each permission switched on or off. A missing old record is treated as
 * an addition. Otherwise a delete request ends the call early, and only a normal edit compares
 * fields and permissions with old. For a migration, the replacement profile's name is read from
 * the database through WcfProfileGetter.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlOperations;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class ProfileChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfProfile update, WcfProfile old, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();
            // On creation, only allowed permissions are logged. For example, a new profile with
            // three permissions, one of them allowed, gives the added entry plus one enabled
            // entry.
            if (old == null)
            {
                // Added
                logs.Add(ProfileLogBuilder.Added(info.LogTime,
                    info.EmployeeId, update.Id, update.Name));
                old = new WcfProfile() { Id = update.Id, Name = update.Name };
                if (update.Permissions != null)
                {
                    foreach (WcfPermission permission in update.Permissions)
                    {
                        if (permission.Allowed)
                        {
                            logs.Add(ProfileLogBuilder.PermissionEnabled(info.LogTime,
                                info.EmployeeId, update.Id, update.Name, permission.Task));
                        }
                    }
                }
                return logs;
            }
            // The delete check runs only after old is known to exist, so deleting a profile with
            // no old record is logged as an addition.
            if (update.Delete)
            {
                // A delete with a replacement logs only the migration to that profile and no
                // separate deletion entry.
                if (update.ReplacementProfileId != null)
                {
                    WcfProfile replacementProfile =  new WcfProfileGetter(info.DbConnection).GetByPrimaryKey((int)update.ReplacementProfileId);
                    // Migrated users
                    logs.Add(ProfileLogBuilder.Migrated(info.LogTime, info.EmployeeId, update.Id, (int)update.ReplacementProfileId, update.Name, replacementProfile.Name));
                    return logs;
                }

                // Deleted
                logs.Add(ProfileLogBuilder.Deleted(info.LogTime,
                    info.EmployeeId, update.Id, old.Name));
                return logs;
            }
            // Name
            if (update.Name != old.Name)
            {
                logs.Add(ProfileLogBuilder.NameChanged(info.LogTime,
                    info.EmployeeId, update.Id, old.Name, update.Name));
            }

            // Protected
            if(update.Protected != old.Protected)
            {
                // Unlike the other entries, this one is built without the acting employee id.
                logs.Add(ProfileLogBuilder.ProtectedBitCorrection(info.LogTime, update.Id, update.Name));
            }

            // Permissions
            if (update.Permissions != null && old.Permissions != null)
            {
                // Permissions are compared only when both lists exist. Each updated permission is
                // matched to the old one by Task, and a permission that exists only in old
                // produces no entry.
                foreach (WcfPermission permission in update.Permissions)
                {
                    WcfPermission oldP = old.Permissions.FirstOrDefault(op => op.Task == permission.Task);
                    // Only a change in Allowed is logged, as enabled or disabled according to the
                    // new value.
                    if (oldP.Allowed != permission.Allowed)
                    {
                        if (permission.Allowed)
                        {
                            logs.Add(ProfileLogBuilder.PermissionEnabled(info.LogTime,
                                info.EmployeeId, update.Id, update.Name, permission.Task));
                        }
                        else
                        {
                            logs.Add(ProfileLogBuilder.PermissionDisabled(info.LogTime,
                                info.EmployeeId, update.Id, update.Name, permission.Task));
                        }
                    }
                }
            }

            return logs;
        }
    }
}
