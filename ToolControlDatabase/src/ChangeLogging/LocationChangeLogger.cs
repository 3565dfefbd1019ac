/*
 * Compares an incoming location with the stored one and returns event-log entries, each tagged
 * with the parent location id supplied by the caller. Contact and template changes read the
 * database through LogInfo.DbConnection. The contact lookup resolves each contact's home location,
 * and the template lookup resolves display names. The order of entries follows the order of the
 * checks.
 */
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class LocationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfLocation update, WcfLocation old, int locationParentId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(LocationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, locationParentId));
                logs.Add(LocationLogBuilder.LocationTypeSet(info.LogTime, info.EmployeeId, update.Id, locationParentId, update.LocationType));
                old = new WcfLocation(update.LocationType) { Id = update.Id, Deactivated = false};
            }
            if (update.Deactivated && !old.Deactivated)
                logs.Add(LocationLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, locationParentId));

            if (!update.Deactivated && old.Deactivated)
                logs.Add(LocationLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, locationParentId));

            if (update.Name != old.Name)
                logs.Add(LocationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, old.Name, update.Name, locationParentId));

            if (update.CustomerId != old.CustomerId)
                logs.Add(LocationLogBuilder.CustomIdChanged(info.LogTime, info.EmployeeId, update.Id, old.CustomerId, update.CustomerId, locationParentId));

            if (update.Notes != old.Notes)
                logs.Add(LocationLogBuilder.NotesChanged(info.LogTime, info.EmployeeId, update.Id, old.Notes, update.Notes, locationParentId));

            // Changing a tag from "A" to "B" logs deleted "A" and then added "B". Going from empty
            // to "B" logs only the add, and going from "A" to empty logs only the delete.
            if (update.Tag != old.Tag)
            {
                if (!string.IsNullOrEmpty(old.Tag))
                    logs.Add(TagLogBuilder.LocationDeleted(info.LogTime, info.EmployeeId, update.Id, locationParentId, old.Tag));
                if (!string.IsNullOrEmpty(update.Tag))
                    logs.Add(TagLogBuilder.LocationAdded(info.LogTime, info.EmployeeId, update.Id, locationParentId, update.Tag));
            }

            if (old.ContactId != update.ContactId)
            {
                if (old.ContactId != null)
                {
                    // When the employee is not found, or has no home location, -1 is logged in
                    // place of the home location id.
                    var oldContactHomeLocationId = new EmployeeDb(info.DbConnection).GetById(old.ContactId.Value)?.HomeLocationId ?? -1;
                    logs.Add(LocationContactLogBuilder.Deleted(info.LogTime, info.EmployeeId, old.ContactId.Value, oldContactHomeLocationId, update.Id, locationParentId));
                }
                if (update.ContactId != null)
                {
                    var contactHomeLocationId = new EmployeeDb(info.DbConnection).GetById(update.ContactId.Value)?.HomeLocationId ?? -1;
                    logs.Add(LocationContactLogBuilder.Added(info.LogTime, info.EmployeeId, update.ContactId.Value, contactHomeLocationId, update.Id, locationParentId));
                }
            }

            // Both template ids are resolved to display names. A null id gives a null name, so
            // adding or removing a template is still logged with one side empty.
            if (old.TemplateId != update.TemplateId)
            {
                var locationTemplateDb = new LocationTemplateDb(info.DbConnection);
                var oldTemplateName = old.TemplateId != null ? locationTemplateDb.GetTemplateNameDisplay(old.TemplateId.Value).DisplayName : null;
                var newTemplateName = update.TemplateId != null ? locationTemplateDb.GetTemplateNameDisplay(update.TemplateId.Value).DisplayName : null;
                logs.Add(LocationLogBuilder.TemplateChanged(info.LogTime, info.EmployeeId, update.Id, old.TemplateId, update.TemplateId, oldTemplateName, newTemplateName, locationParentId));
            }


            return logs;
        }
    }
}
