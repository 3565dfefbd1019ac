/*
 * Builds event-log entries that describe how a personal tool record changed, each stamped with the
 * acting employee and the owner's home location. A deletion yields a single entry built from the
 * previous record. An addition yields an added entry, and an edit yields owner and part number
 * entries where those differ. Description and notes are then compared for both additions and
 * edits.
 */
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlOperations;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class PersonalToolChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfPersonalTool update, bool isDeleting, WcfPersonalTool previous, LogInfo info)
        {
            // Reads the employee record from the database; LogChanges calls it exactly once, for
            // the previous owner on delete and for the new owner otherwise.
            int GetEmployeeHomeLocationId(int empId)
            {
                return new EmployeeDb(info.DbConnection, true).GetById(empId).HomeLocationId;
            }
            List<WcfEventLog> logs = new List<WcfEventLog>();
            // On delete, previous supplies the owner and the part number, so it must not be null;
            // the update contributes only its Id.
            if (isDeleting)
            {
                // Deleted Tool
                logs.Add(PersonalToolLogBuilder.Deleted(info.LogTime, info.EmployeeId, previous.OwnerId, GetEmployeeHomeLocationId(previous.OwnerId), update.Id, previous.PartNumber));
                return logs;
            }
            int ownerHomeLocation = GetEmployeeHomeLocationId(update.OwnerId);
            if (previous == null)
            {
                // Added
                logs.Add(PersonalToolLogBuilder.Added(info.LogTime,
                    info.EmployeeId, update.OwnerId, ownerHomeLocation, update.Id, update.PartNumber));
            }
            else
            {
                // Owner
                if (previous.OwnerId != update.OwnerId)
                {
                    // The owner-change entry records only the new owner and that owner's home
                    // location, not the previous owner.
                    logs.Add(PersonalToolLogBuilder.OwnerChanged(info.LogTime,
                    info.EmployeeId, update.OwnerId, ownerHomeLocation, update.Id));
                }

                // Part number
                if (previous.PartNumber != update.PartNumber)
                {
                    logs.Add(PersonalToolLogBuilder.PartNumberChanged(info.LogTime,
                    info.EmployeeId, update.OwnerId, ownerHomeLocation, update.Id, update.PartNumber, previous.PartNumber));
                }
            }

            // Description
            if (previous?.Description != update.Description)
            {
                // When previous is null, the null-conditional makes the old value null. A new tool
                // with a description therefore gets both an added entry and a description entry,
                // while a new tool whose description is null logs nothing here.
                logs.Add(PersonalToolLogBuilder.DescriptionChanged(info.LogTime,
                info.EmployeeId, update.OwnerId, ownerHomeLocation, update.Id, update.Description, previous?.Description));
            }

            // Notes
            if (previous?.Notes != update.Notes)
            {
                // Same rule as for the description. Plain string equality is used, so a change
                // between null and an empty string is logged.
                logs.Add(PersonalToolLogBuilder.NotesChanged(info.LogTime,
                info.EmployeeId, update.OwnerId, ownerHomeLocation, update.Id, update.Notes, previous?.Notes));
            }
            return logs;
        }
    }
}
