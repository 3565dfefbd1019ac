/*
 * Applies one employee update. ManageUpdate adds, updates or deactivates the employee, then writes
 * its access, location profiles and groups when the update carries them. Deactivating an active
 * employee also drops badges, profiles, groups, notifications and reports. On the service it also
 * removes login access and any employee token. The stored employee is kept in mPreviousItem, and a
 * token updater created during deactivation is kept in mTokenUpdater so LogChanges can add its
 * logs; both are set only once ManageUpdate has run.
 */
using System.Collections.Generic;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class EmployeeUpdater : IDbUpdateManager
    {
        #region IDbUpdateManager Members
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.EmployeeUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly WcfEmployeeUpdate mUpdate;
        private WcfEmployee mPreviousItem;
        /// <summary>
        /// True when writing to the service database. Unique-field clearing runs only off the
        /// service; access, token and notification logging run only on it.
        /// </summary>
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Set only when deactivation on the service finds an employee token to delete.
        /// </summary>
        private EmployeeTokenUpdater mTokenUpdater;

        public EmployeeUpdater(WcfEmployeeUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        /// <summary>
        /// Used for debugging and tracing
        /// </summary>
        /// <returns></returns>
        public string GetUpdateType()
        {
            return nameof(EmployeeUpdater);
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
            var eventLogs = EmployeeChangeLogger.LogChanges(mUpdate.Employee, mPreviousItem, logInfo);
            // Token logs are added only when a deactivation deleted a token.
            if (mTokenUpdater != null)
            {
                eventLogs.AddRange(mTokenUpdater.LogChanges(logInfo));
            }

            return eventLogs;
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfEmployeeUpdateValidator.Validate(mUpdate, logInfo, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            EmployeeDb db = new EmployeeDb(logInfo.DbConnection, mIsServiceDb);
            EmployeeAccessDb eaDb = new EmployeeAccessDb(logInfo.DbConnection);

            // Note: This refresh no longer autogenerates names if the name is null, that's done in the NET/Admin client.
            mUpdate.Employee.DisplayNameRefresh();

            // Update badge or customer id on existing employee.
            // Updated employee will no longer have blank badge value.
            if (!mIsServiceDb)
            {
                // Off the service, badges and unique fields held by other employees are cleared
                // before this employee is written. Each clearing runs only when at least one of
                // its values is set.
                if (mUpdate.Employee.Badge != null || mUpdate.Employee.TemporaryBadge != null)
                    db.ClearBadgesNotAssignedToUser(mUpdate.Employee.Id, mUpdate.Employee.Badge, mUpdate.Employee.TemporaryBadge?.Badge);

                // Check for WSERivce Null Value to preserve existing behavior
                if (mUpdate.Employee.UserName != null || mUpdate.Employee.CustomerId != null)
                    db.ClearUniqueFieldsNotAssignedToUser(mUpdate.Employee.Id, mUpdate.Employee.CustomerId, mUpdate.Employee.UserName);
            }

            // Read after the clearing above, so the previous state reflects it.
            mPreviousItem = db.GetById(mUpdate.Employee.Id);
            if (mPreviousItem == null)
            {
                db.Add(mUpdate.Employee);
            }
            else if (!mPreviousItem.Deactivated && mUpdate.Employee.Deactivated)
            {
                // Deactivation reloads the stored employee, so any other field changes in the
                // incoming update are dropped; only the deactivated flag is applied.
                mUpdate.Employee = db.GetById(mUpdate.Employee.Id);
                mUpdate.Employee.Deactivated = true;

                db.Deactivate(mUpdate.Employee);
                // Badges are cleared on the in-memory object after Deactivate, which affects what
                // LogChanges compares. The empty profile and group lists are then passed to the
                // relation updates at the end instead of being skipped.
                mUpdate.Employee.Badge = null;
                mUpdate.Employee.TemporaryBadge = null;
                mUpdate.LocationProfiles = new List<WcfProfileRelation>(0);
                mUpdate.Groups = new List<int>(0);
                NotificationsDb notificationsDb = new NotificationsDb(logInfo.DbConnection, mIsServiceDb);
                var deletedNotifications = notificationsDb.DeleteForEmployee(mUpdate.Employee.Id, mIsServiceDb);
                // Notification deletions are written to the event log and recorded only on the
                // service.
                if (deletedNotifications.Count > 0 && mIsServiceDb)
                {
                    var logDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                    foreach (var notification in deletedNotifications)
                    {
                        var events = NotificationChangeLogger.LogChanges(notification, null, logInfo);
                        foreach (var ev in events)
                        {
                            logDb.AddEventLog(ev);
                        }

                        RecordedEvents.AddRange(events);
                    }
                }

                ScheduledReportDb scheduledReportDb = new ScheduledReportDb(logInfo.DbConnection, mIsServiceDb);
                scheduledReportDb.DeleteForEmployeeId(mUpdate.Employee.Id);
                ReportDb reportDb = new ReportDb(logInfo.DbConnection, mIsServiceDb);
                reportDb.DeleteForEmployeeID(mUpdate.Employee.Id);

                if (mIsServiceDb)
                {
                    // Nulling EmployeeAccess keeps the access step below from writing the row that
                    // is deleted here.
                    mUpdate.EmployeeAccess = null;
                    eaDb.Delete(mUpdate.Employee.Id);

                    var employeeTokensDb = new EmployeeTokensDb(logInfo.DbConnection);
                    var employeeToken = employeeTokensDb.GetByEmployeeId(mUpdate.Employee.Id);
                    if (employeeToken != null)
                    {
                        // The token is marked deleted and written through its own updater, and
                        // that updater's events join this one's.
                        employeeToken.Delete();
                        mTokenUpdater = new EmployeeTokenUpdater(employeeToken);
                        mTokenUpdater.ManageUpdate(logInfo);

                        RecordedEvents.AddRange(mTokenUpdater.RecordedEvents);
                    }
                }
            }
            else
            {
                db.Update(mUpdate.Employee);
            }

            // Access is written only on the service; its events are stored in the event log right
            // away and also recorded.
            if (mIsServiceDb && mUpdate.EmployeeAccess != null)
            {
                var events = UpdateEmployeeAccess(mUpdate.Employee.Id, mUpdate.Employee.HomeLocationId, eaDb, mUpdate.EmployeeAccess, logInfo);
                var logDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                foreach (var ev in events)
                {
                    logDb.AddEventLog(ev);
                }
                RecordedEvents.AddRange(events);
            }

            // A null list leaves the relations untouched, while any list, even an empty one, is
            // passed on. The service variant of each db class is built from the whole LogInfo.
            if (mUpdate.LocationProfiles != null)
            {
                var profilesDb = mIsServiceDb ? new EmployeeLocationProfilesDb(logInfo) : new EmployeeLocationProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(profilesDb.UpdateLocationProfilesForEmployee(mUpdate.Employee.Id, mUpdate.LocationProfiles));
            }

            if (mUpdate.Groups != null)
            {
                var groupsDb = mIsServiceDb ? new EmployeesGroupsDb(logInfo) : new EmployeesGroupsDb(logInfo.DbConnection);
                RecordedEvents.AddRange(groupsDb.UpdateGroupsForEmployee(mUpdate.Employee.Id, mUpdate.Groups));
            }
        }

        /// <summary>
        /// Writes an employee's access row and returns its change logs. The logs are computed
        /// against the stored row before hashing and the resets below. A Delete flag removes the
        /// row. Otherwise PwHash must hold the clear password: it is replaced by a hash with a
        /// fresh salt, LastPwChange is set to the current UTC time and NumFailedLogins to 0, and
        /// the row is then added or updated.
        /// </summary>
        public static IEnumerable<WcfEventLog> UpdateEmployeeAccess(int employeeId, int employeeHomeLocationId, EmployeeAccessDb accessDb, WcfEmployeeAccess employeeAccess, LogInfo logInfo)
        {
            WcfEmployeeAccess previousAccess = accessDb.GetById(employeeId);

            employeeAccess.EmployeeId = employeeId;

            var eventLogs = EmployeeAccessChangeLogger.LogChanges(employeeAccess, previousAccess, employeeHomeLocationId, logInfo);
            if (employeeAccess.Delete)
            {
                accessDb.Delete(employeeId);
                return eventLogs;
            }

            // Replace clear password with password hash
            string newSalt = SaltedHasher.GetSalt();
            string newHash = SaltedHasher.GetHash(employeeAccess.PwHash, newSalt);
            employeeAccess.PwSalt = newSalt;
            employeeAccess.PwHash = newHash;

            employeeAccess.LastPwChange = System.DateTime.UtcNow;
            employeeAccess.NumFailedLogins = 0;

            if (previousAccess == null)
            {
                accessDb.Add(employeeAccess);
                return eventLogs;
            }

            // Service always sends LastLogin=null, so preserve the old LastLogin date saved in the database
            employeeAccess.LastLogin = previousAccess.LastLogin;
            accessDb.Update(employeeAccess);

            return eventLogs;
        }
        #endregion
    }
}
