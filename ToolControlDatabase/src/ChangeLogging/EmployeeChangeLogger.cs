using System.Collections.Generic;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class EmployeeChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfEmployee update, WcfEmployee old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(EmployeeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                logs.Add(EmployeeLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                old = new WcfEmployee { Id = update.Id, Deactivated = false, HomeLocationId = update.HomeLocationId };
            }
            if (update.Deactivated && !old.Deactivated)
                logs.Add(EmployeeLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            if (!update.Deactivated && old.Deactivated)
                logs.Add(EmployeeLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            if (update.DisplayName != old.DisplayName)
                logs.Add(EmployeeLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.DisplayName, update.DisplayName));

            // A null language is shown with the localized default-device text on either side of
            // the change, rather than as an empty value.
            if (update.Language != old.Language)
                logs.Add(
                    EmployeeLogBuilder.LanguageChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId,
                        old.Language?.ToString() ?? ToolControlSystem.LocalizedText.GUIStrings.DeviceDefault,
                        update.Language?.ToString() ?? ToolControlSystem.LocalizedText.GUIStrings.DeviceDefault
                    ));

            if (update.ImageUpdated != old.ImageUpdated)
                logs.Add(EmployeeLogBuilder.ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            // A move between home locations is logged as two entries: removed from the old
            // location, then added to the new one.
            if (update.HomeLocationId != old.HomeLocationId)
            {
                logs.Add(EmployeeLogBuilder.HomeLocationRemoved(info.LogTime, info.EmployeeId, update.Id, old.HomeLocationId));
                logs.Add(EmployeeLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
            }

            if(update.Carrier != old.Carrier)
                logs.Add(EmployeeLogBuilder.CarrierChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            if(update.Email != old.Email)
                logs.Add(EmployeeLogBuilder.EmailChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Email, update.Email));

            if(update.CellPhone != old.CellPhone)
                logs.Add(EmployeeLogBuilder.CellPhoneChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

            if (update.CustomerId != old.CustomerId)
                logs.Add(EmployeeLogBuilder.CustomIdChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.CustomerId, update.CustomerId));

            if (update.UserName != old.UserName)
                logs.Add(EmployeeLogBuilder.UsernameChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.UserName, update.UserName));

            // Both shifts are loaded by primary key so their names can be logged next to the ids.
            // A null id or a lookup that returns null is written as the event log's empty symbol.
            if (update.ShiftId != old.ShiftId)
            {
                 var wcfShiftGetter = new WcfShiftGetter(info.DbConnection);
                var oldShift = old.ShiftId != null? wcfShiftGetter.GetByPrimaryKey(old.ShiftId.Value) : null;
                var newShift = update.ShiftId != null? wcfShiftGetter.GetByPrimaryKey(update.ShiftId.Value) : null;
                logs.Add(EmployeeLogBuilder.ShiftChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.ShiftId, update.ShiftId, 
                    oldShift == null? ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL: oldShift.Name,
                    newShift == null? ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL : newShift.Name));
            }

            // Replacing a badge logs a delete of the old value followed by an add of the new one.
            // Because of the whitespace checks, a badge going from "A" to empty logs only the
            // delete, and whitespace-only badges are never logged.
            if (update.Badge != old.Badge)
            {
                if (!string.IsNullOrWhiteSpace(old.Badge))
                    logs.Add(BadgeLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Badge));
                if (!string.IsNullOrWhiteSpace(update.Badge))
                    logs.Add(BadgeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, update.Badge));
            }

            // Traces: when the temporary badge is removed, or its badge value changes, the old
            // badge is logged as deleted. When the same badge keeps a new end time, only the
            // access-time change is logged. When the badge value and the end time both change,
            // both entries are logged here, and the add follows below.
            if (old.TemporaryBadge != null)
            { 
                if (update.TemporaryBadge == null || update.TemporaryBadge.Badge != old.TemporaryBadge.Badge)
                    logs.Add(BadgeLogBuilder.TemporaryDeleted(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.TemporaryBadge.Badge));
                if (update.TemporaryBadge != null && update.TemporaryBadge.EndTime != old.TemporaryBadge.EndTime)
                    logs.Add(BadgeLogBuilder.TemporaryAccessTimeChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.TemporaryBadge.EndTime, update.TemporaryBadge.EndTime));
            }
            // A temporary badge that is new, or whose badge value differs from the stored one, is
            // logged as added together with its end time.
            if (update.TemporaryBadge != null && (old.TemporaryBadge == null || update.TemporaryBadge.Badge != old.TemporaryBadge.Badge))
                logs.Add(BadgeLogBuilder.TemporaryAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, update.TemporaryBadge.Badge, update.TemporaryBadge.EndTime));

            return logs;
        }
    }
}
