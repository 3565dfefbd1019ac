/*
 * Turns a notification subscription change into event-log entries, one for each email or text
 * notification category that was added or removed. LogChanges first looks up the logging parent of
 * the source location and the home location of the destination employee or group. It then takes
 * one of three paths: a delete logs each category the update names as removed, a missing old
 * record logs each category as added, and otherwise every flag and status list is compared with
 * the old record. Per-status entries come from ProcessStatusList, which appends to the same list
 * that LogChanges returns, so entries keep the order in which the checks run.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.LocalizedText;

namespace ToolControlDatabase.ChangeLogging
{
    /// <summary>
    /// Contains extension method that logs only the change specified in the WCF notification update.
    /// </summary>
    public static class NotificationChangeLogger
    {
        /// <summary>
        /// Returns an empty list for an edit where nothing differs. On every path, even a delete,
        /// the update supplies the recipient and source location, so those ids must be set on it.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfNotificationUpdate update,
            WcfNotificationUpdate old, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();

            LocationTreeDb locationTreeDb = new LocationTreeDb(info.DbConnection);
            // Looked up once and shared by every entry, since each log records both the source
            // location and its logging parent.
            int parentLocationId = locationTreeDb.GetParentLocationLoggingForLocationId(update.SourceLocationId);

            // Exactly one of these two ends up set and the other stays null: the employee's home
            // location when the notification targets an employee, otherwise the group's.
            int? homeLocationCustomerId = null;
            int? homeLocationVendorId = null;

            if (update.DestEmployeeId != null)
            {
                homeLocationCustomerId = new WcfEmployeeGetter(info.DbConnection).GetByPrimaryKey((int)update.DestEmployeeId).HomeLocationId;
            }
            else
            {
                // Reached whenever DestEmployeeId is null, so DestGroupId is cast to int here and
                // must then hold a value.
                homeLocationVendorId = new WcfGroupGetter(info.DbConnection).GetByPrimaryKey((int)update.DestGroupId).HomeLocationId;
            }

            // A deletion does not consult old; it logs what the update itself carries, channel by
            // channel.
            if (update.Delete)
            {
                // Delete email notifications
                if (update.EmailAllStatuses)
                {
                    // Within a channel the checks are exclusive. The all-statuses flag wins over
                    // alerts, and the individual status list is used only when neither flag is
                    // set. This gives one summary entry instead of one per status.
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
                }
                else if (update.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.Email));
                }
                else
                {
                    // With a null or empty EmailEvents this adds nothing, so a delete with no
                    // email flags and no email statuses logs no email entry.
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailDeleted, update, update.EmailEvents, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.Email);
                }

                // Delete text notifications
                if (update.TextAllStatuses)
                {
                    // The text channel is decided independently of the email channel, so one
                    // delete can log entries for both.
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
                }
                else if (update.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextDeleted, update, update.TextEvents, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.TextMsg);
                }
            }
            else if (old == null)
            {
                // Add all email notifications
                if (update.EmailAllStatuses)
                {
                    // With no previous record, everything the update carries is logged as added.
                    // The same precedence holds as on the delete path: all-statuses first, then
                    // alerts, then individual statuses.
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
                }
                else if (update.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.Email));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailAdded, update, update.EmailEvents, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.Email);
                }

                // Add all text notifications
                if (update.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
                }
                else if (update.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextAdded, update, update.TextEvents, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.TextMsg);
                }
            }
            else
            {
                // All Statues
                if (update.EmailAllStatuses && !old.EmailAllStatuses)
                {
                    // Here each flag is compared on its own against old, so one save can log both
                    // an addition and a removal. For example, switching email all-statuses off and
                    // email alerts on gives one removed entry and one added entry.
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
                }

                if (old.EmailAllStatuses && !update.EmailAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
                }

                // Alerts
                if (update.EmailAlerts && !old.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.Email));
                }

                if (old.EmailAlerts && !update.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.Email));
                }

                // Text
                if (update.TextAllStatuses && !old.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
                }

                // All Statues
                if (old.TextAllStatuses && !update.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
                }

                // Alerts
                if (update.TextAlerts && !old.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
                }

                if (old.TextAlerts && !update.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        homeLocationCustomerId, update.DestEmployeeId, update.DestGroupId, homeLocationVendorId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
                }

                // Email Events
                ToolStatuses[] addEventsEmail = (update.EmailEvents ?? new ToolStatuses[0]).Except(old.EmailEvents ?? new ToolStatuses[0]).ToArray();
                // Except gives the set difference without duplicates. For example, update {A,B}
                // against old {B,C} gives added {A} and deleted {C}. A null status list counts
                // as empty here.
                if (addEventsEmail.Length > 0)
                {
                    // Status lists are compared separately from the flags above, so a change to a
                    // list is still logged when all-statuses is switched on in the same save.
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailAdded, update, addEventsEmail, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.Email);
                }

                // Text Events
                ToolStatuses[] addEventsText = (update.TextEvents ?? new ToolStatuses[0]).Except(old.TextEvents ?? new ToolStatuses[0]).ToArray();
                if (addEventsText.Length > 0)
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextAdded, update, addEventsText, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.TextMsg);
                }

                // Email Events
                ToolStatuses[] deleteEventsEmail = (old.EmailEvents ?? new ToolStatuses[0]).Except(update.EmailEvents ?? new ToolStatuses[0]).ToArray();
                if (deleteEventsEmail.Length > 0)
                {
                    // All removals are logged after all additions. The returned order is therefore
                    // email added, text added, email removed, text removed.
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailDeleted, update, deleteEventsEmail, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.Email);
                }

                // Text Events
                ToolStatuses[] deleteEventsText = (old.TextEvents ?? new ToolStatuses[0]).Except(update.TextEvents ?? new ToolStatuses[0]).ToArray();
                if (deleteEventsText.Length > 0)
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextDeleted, update, deleteEventsText, parentLocationId, homeLocationCustomerId, homeLocationVendorId, GUIStrings.TextMsg);
                }
            }

            return logs;
        }

        /// <summary>
        /// Appends one entry per status in events. The description is the status type's display
        /// name, a space, then the channel label. The two nullable ids receive the home location
        /// ids that LogChanges computed and are passed to the builders unchanged.
        /// </summary>
        private static void ProcessStatusList(List<WcfEventLog> logs, LogInfo info, NotificationLogTypes type,
            WcfNotificationUpdate update, ToolStatuses[] events, int parentLocationId, int? parentEmployeeId, int? parentGroupId, string eventType)
        {
            // Returning here also skips the database read of status types when there is nothing to
            // log.
            if (events == null || events.Length == 0)
            {
                return;
            }
            // All status types are read once per call and then searched in memory for each status.
            List<WcfStatusType> types = new WcfStatusTypeGetter(info.DbConnection).GetAll();
            foreach (ToolStatuses evt in events)
            {
                // The enum value is cast to int and matched against the status type id. First
                // throws InvalidOperationException if no status type has that id.
                string stName = types.First(st => st.Id == (int)evt).DisplayName;
                // The type chooses the builder. Any other NotificationLogTypes value adds nothing
                // for that status.
                switch (type)
                {
                    case NotificationLogTypes.EmailAdded:
                        logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, stName + " " + eventType));
                        break;
                    case NotificationLogTypes.EmailDeleted:
                        logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, stName + " " + eventType));
                        break;
                    case NotificationLogTypes.TextAdded:
                        logs.Add(NotificationLogBuilder.TextAdded(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, stName + " " + eventType));
                        break;
                    case NotificationLogTypes.TextDeleted:
                        logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime,
                        info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, stName + " " + eventType));
                        break;
                }
            }
        }
    }
}
