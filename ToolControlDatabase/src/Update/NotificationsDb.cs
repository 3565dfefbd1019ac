using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Notifications. One rule (a source location to one employee or group) is
    /// stored as several rows, each sending either an email or a text: for all statuses or for
    /// alerts (StatusID NULL), or for one status. WcfNotificationUpdate is the
    /// rule as a whole.
    /// </summary>
    public class NotificationsDb : IDbUpdater<WcfNotification>
    {
        private const string Columns = "SourceLocationID, DestEmployeeID, DestGroupID, StatusID, AllStatuses, Alerts, SendEmail, SendText";

        private readonly DbConnection mDbConnection;

        /// <summary>
        /// useDbIdentity is taken in the form the other table classes take it, but changes
        /// nothing here: a notification row carries no id of its own (WcfNotification has none),
        /// so the ID column is always filled by the database, on the service and on a device.
        /// </summary>
        public NotificationsDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Writes one stored row (from the service).
        /// </summary>
        public void Add(WcfNotification notification)
        {
            InsertRow(mDbConnection, "Notifications",
                V("SourceLocationID", SqlDbType.Int, notification.SourceLocationId),
                V("DestEmployeeID", SqlDbType.Int, notification.DestEmployeeId),
                V("DestGroupID", SqlDbType.Int, notification.DestGroupId),
                V("StatusID", SqlDbType.Int, notification.StatusId),
                V("AllStatuses", SqlDbType.Bit, notification.AllStatuses),
                V("Alerts", SqlDbType.Bit, notification.Alerts),
                V("SendEmail", SqlDbType.Bit, notification.SendEmail),
                V("SendText", SqlDbType.Bit, notification.SendText));
        }

        /// <summary>
        /// Writes the rows of a rule.
        /// </summary>
        public void Add(WcfNotificationUpdate update)
        {
            foreach (WcfNotification row in ToRows(update))
            {
                Add(row);
            }
        }

        /// <summary>
        /// Replaces the stored rows of the rule's source and destination with the rule.
        /// </summary>
        public void Update(WcfNotificationUpdate update)
        {
            DeleteForSourceAndDestination(update);
            Add(update);
        }

        public void DeleteForSourceAndDestination(WcfNotificationUpdate update)
        {
            Execute(mDbConnection, "DELETE FROM Notifications WHERE " + SourceAndDestinationFilter, SourceAndDestinationParameters(update));
        }

        /// <summary>
        /// The stored rule of the update's source and destination, or null.
        /// </summary>
        public WcfNotificationUpdate GetForSourceAndDestination(WcfNotificationUpdate update)
        {
            return Read(SourceAndDestinationFilter, SourceAndDestinationParameters(update)).FirstOrDefault();
        }

        public List<WcfNotificationUpdate> GetForEmployee(int employeeId)
        {
            return Read("DestEmployeeID = @id", V("@id", SqlDbType.Int, employeeId));
        }

        public List<WcfNotificationUpdate> GetForGroup(int groupId)
        {
            return Read("DestGroupID = @id", V("@id", SqlDbType.Int, groupId));
        }

        public List<WcfNotificationUpdate> GetForSourceLocation(int locationId)
        {
            return Read("SourceLocationID = @id", V("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// Deletes the employee's rules and returns them marked Delete (for logging). isServiceDb
        /// changes nothing here: the delete is the same on both databases, and the callers write
        /// the returned rules to the event log only on the service.
        /// </summary>
        public List<WcfNotificationUpdate> DeleteForEmployee(int employeeId, bool isServiceDb)
        {
            return DeleteWhere("DestEmployeeID = @id", V("@id", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// As DeleteForEmployee, for a group's rules.
        /// </summary>
        public List<WcfNotificationUpdate> DeleteForGroup(int groupId, bool isServiceDb)
        {
            return DeleteWhere("DestGroupID = @id", V("@id", SqlDbType.Int, groupId));
        }

        /// <summary>
        /// As DeleteForEmployee, for the rules whose source is the location.
        /// </summary>
        public List<WcfNotificationUpdate> DeleteForLocation(int locationId, bool isServiceDb)
        {
            return DeleteWhere("SourceLocationID = @id", V("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// The rows that store a rule; rows that would send nothing are left out.
        /// </summary>
        public static List<WcfNotification> ToRows(WcfNotificationUpdate update)
        {
            var rows = new List<WcfNotification>();
            WcfNotification Row(int? statusId, bool allStatuses, bool alerts, bool email, bool text) => new WcfNotification
            {
                SourceLocationId = update.SourceLocationId,
                DestEmployeeId = update.DestEmployeeId,
                DestGroupId = update.DestGroupId,
                StatusId = statusId,
                AllStatuses = allStatuses,
                Alerts = alerts,
                SendEmail = email,
                SendText = text
            };

            // A row sends either an email or a text, so each choice is a row of its own.
            if (update.EmailAllStatuses)
                rows.Add(Row(null, true, false, true, false));
            if (update.TextAllStatuses)
                rows.Add(Row(null, true, false, false, true));
            if (update.EmailAlerts)
                rows.Add(Row(null, false, true, true, false));
            if (update.TextAlerts)
                rows.Add(Row(null, false, true, false, true));
            foreach (ToolStatuses status in (update.EmailEvents ?? new ToolStatuses[0]).Distinct().OrderBy(s => (int)s))
                rows.Add(Row((int)status, false, false, true, false));
            foreach (ToolStatuses status in (update.TextEvents ?? new ToolStatuses[0]).Distinct().OrderBy(s => (int)s))
                rows.Add(Row((int)status, false, false, false, true));
            return rows;
        }

        private const string SourceAndDestinationFilter =
            "SourceLocationID = @source AND " +
            "((DestEmployeeID IS NULL AND @destEmployee IS NULL) OR DestEmployeeID = @destEmployee) AND " +
            "((DestGroupID IS NULL AND @destGroup IS NULL) OR DestGroupID = @destGroup)";

        private static DbValue[] SourceAndDestinationParameters(WcfNotificationUpdate update)
        {
            return new[]
            {
                V("@source", SqlDbType.Int, update.SourceLocationId),
                V("@destEmployee", SqlDbType.Int, update.DestEmployeeId),
                V("@destGroup", SqlDbType.Int, update.DestGroupId)
            };
        }

        private List<WcfNotificationUpdate> DeleteWhere(string filter, params DbValue[] parameters)
        {
            List<WcfNotificationUpdate> rules = Read(filter, parameters);
            Execute(mDbConnection, "DELETE FROM Notifications WHERE " + filter, parameters);
            rules.ForEach(r => r.Delete = true);
            return rules;
        }

        /// <summary>
        /// The rows matching the filter, gathered into one rule per source and destination.
        /// </summary>
        private List<WcfNotificationUpdate> Read(string filter, params DbValue[] parameters)
        {
            List<WcfNotification> rows = ReadRows(mDbConnection, "SELECT " + Columns + " FROM Notifications WHERE " + filter,
                r => new WcfNotification
                {
                    SourceLocationId = Convert.ToInt32(r["SourceLocationID"]),
                    DestEmployeeId = NullableInt(r, "DestEmployeeID"),
                    DestGroupId = NullableInt(r, "DestGroupID"),
                    StatusId = NullableInt(r, "StatusID"),
                    AllStatuses = Bool(r, "AllStatuses"),
                    Alerts = Bool(r, "Alerts"),
                    SendEmail = Bool(r, "SendEmail"),
                    SendText = Bool(r, "SendText")
                }, parameters);

            return rows
                .GroupBy(n => (n.SourceLocationId, n.DestEmployeeId, n.DestGroupId))
                .Select(g => new WcfNotificationUpdate
                {
                    SourceLocationId = g.Key.SourceLocationId,
                    DestEmployeeId = g.Key.DestEmployeeId,
                    DestGroupId = g.Key.DestGroupId,
                    EmailAllStatuses = g.Any(n => n.AllStatuses && n.SendEmail),
                    TextAllStatuses = g.Any(n => n.AllStatuses && n.SendText),
                    EmailAlerts = g.Any(n => n.Alerts && n.SendEmail),
                    TextAlerts = g.Any(n => n.Alerts && n.SendText),
                    EmailEvents = g.Where(n => n.StatusId != null && n.SendEmail).Select(n => (ToolStatuses)n.StatusId.Value).ToArray(),
                    TextEvents = g.Where(n => n.StatusId != null && n.SendText).Select(n => (ToolStatuses)n.StatusId.Value).ToArray()
                })
                .ToList();
        }
    }
}
