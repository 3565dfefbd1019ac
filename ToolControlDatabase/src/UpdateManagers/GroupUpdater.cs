/*
 * Applies one group update. ManageUpdate adds, updates or deactivates the group, then updates its
 * member employees and location profiles when the update carries them. Deactivating an active
 * group also empties its members and profiles and deletes its notifications and scheduled reports;
 * on the service it also writes logs for the deleted notifications. The stored group is read into
 * mPreviousItem during ManageUpdate, and LogChanges then compares it with the incoming group.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class GroupUpdater : IDbUpdateManager
    {
        #region IDbUpdateManager Members
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.GroupUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly WcfGroupUpdate mUpdate;
        private WcfGroup mPreviousItem;
        private readonly bool mIsServiceDb;

        public GroupUpdater(WcfGroupUpdate update, bool isServiceDb)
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
            return nameof(GroupUpdater);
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
            return GroupChangeLogger.LogChanges(mUpdate.Group, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfGroupUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var groupDb = new GroupDb(logInfo.DbConnection, mIsServiceDb);
            // Only off the service is the group's name passed to
            // ClearUniqueFieldsNotAssignedToGroup, and this happens before the stored group is
            // read.
            if (!mIsServiceDb)
            {
                // Update name on existing group
                groupDb.ClearUniqueFieldsNotAssignedToGroup(mUpdate.Group.Id, mUpdate.Group.Name);
            }

            mPreviousItem = new WcfGroupGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Group.Id);
            if (mPreviousItem == null)
            {
                groupDb.Add(mUpdate.Group);
            }
            else if (!mPreviousItem.Deactivated && mUpdate.Group.Deactivated)
            {
                // Unlike an employee, a group being deactivated is written with the incoming
                // fields. The empty member and profile lists are then passed to the relation
                // updates below instead of being skipped.
                groupDb.Update(mUpdate.Group);
                mUpdate.Employees = new List<int>(0);
                mUpdate.LocationProfiles = new List<WcfProfileRelation>(0);
                NotificationsDb notificationsDb = new NotificationsDb(logInfo.DbConnection, mIsServiceDb);
                var deletedNotifications = notificationsDb.DeleteForGroup(mUpdate.Group.Id, mIsServiceDb);
                // Deleted notifications are written to the event log and recorded only on the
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
                scheduledReportDb.DeleteForGroupId(mUpdate.Group.Id);
            }
            else
            {
                groupDb.Update(mUpdate.Group);
            }

            // A null list leaves that relation untouched. The service variant of each db class is
            // built from the whole LogInfo.
            if (mUpdate.Employees != null)
            {
                var employeesDb = mIsServiceDb ? new EmployeesGroupsDb(logInfo) : new EmployeesGroupsDb(logInfo.DbConnection);
                RecordedEvents.AddRange(employeesDb.UpdateEmployeesForGroup(mUpdate.Group.Id, mUpdate.Employees));
            }

            if (mUpdate.LocationProfiles != null)
            {
                var profilesDb = mIsServiceDb ? new GroupsLocationsProfilesDb(logInfo) : new GroupsLocationsProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(profilesDb.UpdateLocationProfilesForGroup(mUpdate.Group.Id, mUpdate.LocationProfiles));
            }
        }
        #endregion
    }
}
